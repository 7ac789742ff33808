/*
 * Editor gizmo that casts a ray from start toward end. It draws a green line to end when nothing
 * is hit before end, or a red line up to the hit point otherwise.
 */
using UnityEngine;

public class RaycastTest : MonoBehaviour
{
    public Transform start, end;


	private void OnDrawGizmos()
	{
		if(start == null || end == null)
			return;

        // The ray has no length limit, so hits beyond end are filtered by the distance test below.
        if (Physics.Raycast(start.position, end.position - start.position, out RaycastHit hit))
        {
            // A hit exactly at end's distance counts as blocking and draws red.
            if(hit.distance > Vector3.Distance(start.position, end.position))
            {
                Gizmos.color = Color.green;
				Gizmos.DrawLine(start.position, end.position);
			}
			else
			{
				Gizmos.color = Color.red;
				Gizmos.DrawLine(start.position, hit.point);
			}
        }
        else
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(start.position, end.position);
        }
	}
}
