/*
 * Builds box volumes from mouse input in two phases. CheckStartClick projects the cursor onto the
 * floor and places a zero-scale copy of the volume prefab there. UpdateDrag stretches its x/z
 * footprint between the start and current points, and UpdateHeight raises it by vertical mouse
 * travel. Static fields carry the instance, the points and the footprint center between calls, so
 * calls must come in this order, as MouseInputManager drives them. A right-click raycasts the
 * volume layer to pick an existing volume for tagging.
 */
using UnityEngine;

public class VolumeDefinition
{
    public static Vector3 startPos;
    public static Vector3 endPos;
    public static Vector3 height;
    static GameObject newVolume;
    static Vector3 center;

    public static void CheckSelectionClick()
    {
        RaycastHit hit;
        Ray screenRay = MouseInputManager.cameraObj.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(screenRay, out hit, Mathf.Infinity, MouseInputManager.volumeLayer))
        {
            BoundingVolumeTag.selectedBoundingVolume = hit.transform.GetComponent<BoundingVolume>();
            BoundingVolumeTag.ShowTagOptions();
        }
    }

    public static bool CheckStartClick()
    {
        if (UpdateMouseToPos(true))
        {
            SetStartPoint();
            return true;
        }
        return false;
    }

    public static void UpdateDrag()
    {
        if (UpdateMouseToPos())
        {
            UpdateVolume();
        }
    }

    private static void SetStartPoint()
    {
        newVolume = GameObject.Instantiate(MouseInputManager.volumeObject, startPos, Quaternion.identity);
        newVolume.transform.localScale = Vector3.zero;
    }

    private static void UpdateVolume()
    {
        // Absolute differences let the drag go in any direction; y scale stays at 0.1, a thin slab
        // until the height phase.
        float x = Mathf.Abs(endPos.x - startPos.x);
        float z = Mathf.Abs(endPos.z - startPos.z);
        // For start (0,0,0) and end (4,0,2) the center is (2,0,1) and the scale is (4,0.1,2).
        center = (endPos + startPos) / 2f;

        newVolume.transform.position = center;
        newVolume.transform.localScale = new Vector3(x, 0.1f, z);
    }

    public static void UpdateHeight()
    {
        // Height is 0.01 per pixel of upward travel: 150 pixels gives 1.5, placed at center y+0.75
        // so the bottom stays on the floor. Zero or downward travel leaves the last height.
        float y = (MouseInputManager.endDragPos.y - MouseInputManager.beginDragPos.y) * 0.01f;

        if (y > 0)
        {
            Vector3 newScale = newVolume.transform.localScale;
            newScale.y = y;
            newVolume.transform.localScale = newScale;

            Vector3 newPos = center;
            newPos.y += y / 2f;
            newVolume.transform.position = newPos;
        }
    }

    /// <summary>
    /// Projects the cursor onto the floor, storing the start or end point and returning false if no
    /// usable point is found. End points take the start's y, so the footprint stays level.
    /// </summary>
    private static bool UpdateMouseToPos(bool dragStart = false)
    {
        RaycastHit hit;
        Ray screenRay = MouseInputManager.cameraObj.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(screenRay, out hit, Mathf.Infinity, MouseInputManager.environmentLayers))
        {
            int layer = hit.transform.gameObject.layer;
            if (layer == MouseInputManager.floorColliderLayer)
            {
                // The normal must equal straight up exactly, so sloped floor faces are rejected.
                if (hit.normal == Vector3.up)
                {
                    if (dragStart)
                    {
                        startPos = hit.point;
                    }
                    else
                    {
                        endPos = hit.point;
                        endPos.y = startPos.y;
                    }
                    return true;
                }
            }
            else if (layer == MouseInputManager.buildingColliderLayer)
            {
                // Building hits count only on near-vertical walls; the floor point below the hit
                // is used instead.
                if (Mathf.Abs(hit.normal.y) < 0.2f)
                {
                    RaycastHit floorHit;
                    if (Physics.Raycast(hit.point, Vector3.down, out floorHit, Mathf.Infinity, MouseInputManager.floorLayer))
                    {
                        if (dragStart)
                        {
                            startPos = floorHit.point;
                        }
                        else
                        {
                            endPos = floorHit.point;
                            endPos.y = startPos.y;
                        }
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
