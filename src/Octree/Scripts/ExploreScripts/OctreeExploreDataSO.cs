using UnityEngine;

/** 
 * The scriptable object housing the parameters for an entity to send out rays for lighting the terrain
 */
[CreateAssetMenu(fileName = "OctreeUserData", menuName = "DataObjects/Octree", order = 1)]
public class OctreeExploreDataSO : ScriptableObject
{
    public float executionPriority;

    /// <summary>
    /// Passed to the Octree constructor as its deepest layer.
    /// </summary>
    public byte maxLayers;
    /// <summary>
    /// Forwarded to the native explore call as its layer argument.
    /// </summary>
    public byte explorationLayer;
    /// <summary>
    /// Ray count per entity and the length of every per-entity native array.
    /// </summary>
    public int numPoints;
    public LayerMask mask;

    public bool DebugViewExplored;
    public bool DebugViewUnExplored;

    public float Priority {get {return executionPriority;}}
}
