/*
 * Asset that holds path-following settings: the waypoint arrival threshold, a timeout, the
 * line-drawing material and a home position. It can be created from the DataObjects/PathMoveData
 * menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PathUserData", menuName = "DataObjects/PathMoveData", order = 1)]
public class PathMovementDataSO : ScriptableObject {
	[Tooltip("Threshold for determining whether an object has reached a given position")]
	public float pointDistThreshold;

	[Tooltip("The amount of time that must pass before\n" +
	"an agent reaches the empty 'Timeout' state, which will test\n" +
	"if it can reach its target with Direct movement before calculating\n" +
	"a new path")] public float pathTimeout;

	[Tooltip("Line Rendering Material")]
	public Material pathDrawMat;
	public Vector3 homePosition;
}
