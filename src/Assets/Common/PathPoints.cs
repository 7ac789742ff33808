/*
 * Collects the positions of this object's children into a shared static array in Awake. It hands
 * out random points from that array and outlines the children as cubes in the editor.
 */
using UnityEngine;


public class PathPoints : MonoBehaviour
{
    static public Vector3[] pathPoints;

    private void Awake()
    {
        pathPoints = new Vector3[transform.childCount];


        for (int i = 0; i < pathPoints.Length; i++)
        {
            pathPoints[i] = transform.GetChild(i).position;
        }
    }
    /// <summary>
    /// a is picked at random. b is rerolled until its position differs from a, so the two never sit
    /// on the same spot.
    /// </summary>
    static public void GetPair(out Vector3 a, out Vector3 b)
    {

        a = pathPoints[Random.Range(0, pathPoints.Length)];

        do
        {
            b = pathPoints[Random.Range(0, pathPoints.Length)];
        } while (a == b);
    }
    static public Vector3 GetPoint()
    {
        return pathPoints[Random.Range(0, pathPoints.Length)];
    }

    void OnDrawGizmos()
    {
        // Gizmos are drawn only while not playing, so the grey in-play colour below is never
        // chosen.
        if (Application.isPlaying)
            return;

        foreach (Transform child in transform)
        {
            Gizmos.color = Application.isPlaying ? new Color(0.5f, 0.5f, 0.5f, 0.2f) : Color.white;
            Gizmos.DrawWireCube(child.position, Vector3.one);
        }
    }
}
