/*
 * Pans and zooms an orthographic camera with momentum while the pointer is not over the node
 * panel. Middle-button drags feed a velocity applied in FixedUpdate. Scroll input feeds a zoom
 * velocity applied in Update. Both decay by 0.75 per step.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class GraphMouseMove : MonoBehaviour
{
    private bool isPanning;
    private Camera cam;
    private float scrollVel;
    private Vector3 vel;

    // function Awake() is called when the script instance is being loaded.
    void Awake()
    {
        cam = GetComponent<Camera>();
        vel = Vector3.zero;
    }

    [Range(0f, 1f)]
    public float panSpeed;
    public float scrollSpeed;
    public float minZoom;
    private float sDistance;

    void Update()
    {
        Controller c = FindObjectOfType<Controller>();

        if (!c.overNodePanel)
        {
            if (Input.anyKey == true)
            {
                if (Input.GetMouseButtonDown(2))
                {
                    StartCoroutine(middleMouseDrag());
                }
            }
            scrollVel += Input.mouseScrollDelta.y;
            cam.orthographicSize -= scrollVel * scrollSpeed * Time.deltaTime;
            // The zoom floor is fixed at 5; minZoom only scales panning.
            cam.orthographicSize = Mathf.Max(cam.orthographicSize, 5f);
            scrollVel *= 0.75f;
        }
    }

    IEnumerator middleMouseDrag()
    {
        isPanning = true;

        Vector3 start = Input.mousePosition;
        while (Input.GetMouseButton(2))
        {
            Vector3 cur = Input.mousePosition;
            vel += (start - cur);
            start = cur;
            yield return null;
        }

        isPanning = false;
    }


    void FixedUpdate()
    {
        // Panning scales with zoom: at orthographicSize 10 and minZoom 5, each step moves twice as
        // far as at size 5.
        transform.position += vel * panSpeed * (cam.orthographicSize / minZoom);
        vel *= 0.75f;
    }
}
