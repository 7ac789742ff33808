/*
 * Caches the attached Rigidbody on Start and walks the assigned rotor transforms each physics
 * step. OnValidate logs an error in the editor when rotors is unassigned.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(AgentIdComponent))]
public class PhysicsBasedMovement : MonoBehaviour
{
    Rigidbody rb;

    [SerializeField] private Transform[] rotors;

    private int id = -1;
    public int ID => id;

    void OnValidate()
    {
        if (rotors == null)
            Debug.LogError("Rotors points must be assigned");
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        foreach (var rotorPlace in rotors)
        {
        }
    }
}
