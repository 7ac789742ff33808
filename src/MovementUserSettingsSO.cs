/*
 * Holds movement tuning values as an asset created from the DataObjects/Movement menu; Priority
 * exposes executionPriority read-only.
 */
using UnityEngine;

//setup scriptable obj
[CreateAssetMenu(fileName = "MovementUserData", menuName = "DataObjects/Movement", order = 1)]
public class MovementUserSettingsSO : ScriptableObject
{
    public float maxSpeed = default;
    public float accSpeed = default;
    public float executionPriority = default;

    public float Priority => executionPriority;
}
