/*
 * Stores camera movement and rotation settings as an asset and turns them into speeds. Each speed
 * lerps between the x and y of its Vector2 and uses its curve only when an obstacle is ahead.
 * Changes to the collision settings at runtime reach listeners only through broadcastColChange.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "Camera Control Settings", menuName = "Camera Controls/Camera Settings", order = 1)]
public class CameraControlData : ScriptableObject
{
    [Header("Collisions")]
    public bool worldCollisions;
    public float collisionRadius;

    [Header("Movement")]
    public AnimationCurve accCurve;
    public Vector2 accSpeed;
    public AnimationCurve panCurve;
    public Vector2 panSpeed;
    public AnimationCurve scrollCurve;
    public Vector2 scrollSpeed;
    [Space(10)]
    public float maxMoveSpeed;
    public float dragAmount;
    public float mouseDistanceScale;
    [Header("Sensitivity")]
    public Vector2 sensitivity;
    public float trackballMod;
    [Header("Inversions")]
    public bool invertX;
    public bool invertY;

    [Header("Debug")]
    public bool debugMovement;
    public bool debugRotation;

    [Header("Control Types")]
    public CamRotType rotType;
    public CamMoveType moveType;

    public delegate void collisionChange(bool toggle, float radius);
    public event collisionChange collisionChangeEvent;


    /// <summary>
    /// Without an obstacle this returns 1, so the speed is the y end. For example, panSpeed (2, 10)
    /// gives 10, while with an obstacle and a curve value of 0.5 at t it gives 6.
    /// </summary>
    float timeEval(float t, AnimationCurve c, bool b = false) { return b ? c.Evaluate(t) : 1; }

    public float GetPanSpeed(float t, bool obstacle = false)
    {
        return Mathf.Lerp(panSpeed.x, panSpeed.y, timeEval(t, panCurve, obstacle));
    }
    public float GetScrollSpeed(float t, bool obstacle = false)
    {
        return Mathf.Lerp(scrollSpeed.x, scrollSpeed.y, timeEval(t, scrollCurve, obstacle));
    }
    public float GetAccSpeed(float t, bool obstacle = false)
    {
        return Mathf.Lerp(accSpeed.x, accSpeed.y, timeEval(t, accCurve, obstacle));
    }
    public void broadcastColChange()
    {
        if (collisionChangeEvent != null)
        {
            collisionChangeEvent(worldCollisions, collisionRadius);
        }
    }

    public Vector2 GetInversion()
    {
        // Gives -1 for each inverted axis, and callers multiply this into their mouse deltas.
        return new Vector2(invertX ? -1 : 1, invertY ? -1 : 1);
    }
}
