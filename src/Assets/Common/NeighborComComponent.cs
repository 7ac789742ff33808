/*
 * Copies its agent's AgentIdComponent id into MovementID at Start. It requires a BaseMovement on
 * the same object.
 */
using UnityEngine;
using JobMovement;

[RequireComponent(typeof(BaseMovement))]
public class NeighborComComponent : MonoBehaviour
{
    int ID;
    public int MovementID {
        get
        { return ID; }
        private set
        { ID = value; }

    }

    void Start()
    {
        MovementID = GetComponent<AgentIdComponent>().compId;
    }

}
