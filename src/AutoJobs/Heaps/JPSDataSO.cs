/*
 * Asset that holds tuning values for the pathfinding agents. It can be created from the
 * DataObjects/JPSData asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "JPSUserData", menuName = "DataObjects/JPSData", order = 1)]
public class JPSDataSO : ScriptableObject
{
    [SerializeField] public float priority;
    public int cycleCount;
    [Tooltip("The amount of time that must pass before\n" 
    + "an agent reaches the empty state before performing A*")]
    public float emptyTimeout;
    [Tooltip("The amount of time that must pass before\n" 
    + "an agent reaches the 'pathClear' state before recalculating a new path")]
	public float pathTimeout;
    [Tooltip("The minimum number of times that an agent has\n" 
    + "to fail raycasting before reaching the failRaycastTimeout state")]
    public int pathFailThreshold;
    [Tooltip("How far arround to try reach an position around of it's current position,\n" 
    + "if a fail occur what is the distance from the original point to attempt to find a new one around")]
    public float Ray_Dist;
    [Tooltip("Colliders that the search rays should interact with")]
    public LayerMask Layer_Mask;
	/// <summary>
	/// Hidden from the inspector because JPSComponentManager fills it at runtime with one flag per
	/// agent and toggles the flags together.
	/// </summary>
	[HideInInspector] public bool[] agentViewPath;
	[HideInInspector] public bool viewAllAgentPaths;
}
