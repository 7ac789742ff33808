/*
 * An editable asset holding a priority, exposed read-only, plus wait timings, a raycast layer mask
 * and a connection debug-view flag.
 */
using UnityEngine;

using FlexibleNativeTypes;

[CreateAssetMenu(fileName = "NeighborUserData", menuName = "DataObjects/Neighbors", order = 1)]
public class NeighborData : ScriptableObject
{

    [SerializeField]
    private float priority;
    public float Priority {
        get
        { return priority; }
    }

    public float timeToWait;
    public float currentTime;
    public LayerMask layerMask;
    public bool DebugViewConnection;
    bool waiting = false;
}
