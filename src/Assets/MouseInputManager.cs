/*
 * Routes mouse and keyboard input each frame through three exclusive modes: box-selecting agents,
 * sizing a volume footprint, and raising the volume's height. When no mode is active, a click
 * starts one of them or does a single-agent pick. Start caches the camera, layer masks, layer
 * indices, volume prefab and agent count in static fields, which AgentSelect and VolumeDefinition
 * read. beginDragPos and endDragPos are shared drag state for both helpers. A coroutine refreshes
 * the position and velocity text twice a second, and OnGUI draws the selection rectangle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JobMovement;
using Unity.Collections;
using Unity.Jobs;

public class MouseInputManager : MonoBehaviour
{
    public static Camera cameraObj;
    public Text agentPositionText;
    public Text agentVelocityText;

    /// <summary>
    /// These are bit masks for Physics.Raycast, while the fields below are single layer indices
    /// compared with gameObject.layer.
    /// </summary>
    public static int colliderLayers;
    public static int environmentLayers;
    public static int floorLayer;
    public static int volumeLayer;

    public static int agentColliderLayer;
    public static int floorColliderLayer;
    public static int buildingColliderLayer;

    public static int agentCount;
    public static Vector3 endDragPos;
    public static Vector3 beginDragPos;

    public GameObject VolumeObject;
    public static GameObject volumeObject;

    private AgentToRenderers agentRenderer;

    /// <summary>
    /// At most one of these is true at a time, and Update checks them in this order.
    /// </summary>
    private bool selectingAgents = false;
    private bool creatingVolumeSize = false;
    private bool creatingVolumeHeight = false;

    void Start()
    {
        agentRenderer = AgentToRenderers.Instance;

        cameraObj = Camera.main;
        colliderLayers = LayerMask.GetMask("AgentCollider", "StaticBG", "Floor");
        environmentLayers = LayerMask.GetMask("StaticBG", "Floor");
        floorLayer = LayerMask.GetMask("Floor");
        volumeLayer = LayerMask.GetMask("BoundingVolume");

        agentColliderLayer = LayerMask.NameToLayer("AgentCollider");
        floorColliderLayer = LayerMask.NameToLayer("Floor");
        buildingColliderLayer = LayerMask.NameToLayer("StaticBG");

        volumeObject = VolumeObject;
        agentCount = AgentSpawn.spawnCount;

        StartCoroutine(UpdateUI());
    }

    void Update()
    {
        if (selectingAgents)
        {
            if (Input.GetMouseButtonUp(0))
            {
                selectingAgents = false;
                // The drag start hid all paths, so if nothing was caught, path visibility goes
                // back to the global view-all setting.
                if(agentRenderer.selectedAgents.Count == 0)
                {
                    agentRenderer.ShowHideAllViewPaths();
                }
            }
            else
            {
                endDragPos = Input.mousePosition;
                AgentSelect.UpdateDrag();
            }
        }
        else if(creatingVolumeSize)
        {
            if(Input.GetMouseButtonUp(0))
            {
                // Releasing the button ends the footprint and starts the height phase, resetting
                // the drag positions so height is measured from this point.
                creatingVolumeSize = false;
                creatingVolumeHeight = true;
                beginDragPos = Input.mousePosition;
                endDragPos = Input.mousePosition;
            }
            else
            {
                VolumeDefinition.UpdateDrag();
            }
        }
        else if(creatingVolumeHeight)
        {
            // The height phase ends on the next press, and that press does not also start a
            // selection, because the idle branch is skipped this frame.
            if(Input.GetMouseButtonDown(0))
            {
                creatingVolumeHeight = false;
            }
            else
            {
                endDragPos = Input.mousePosition;
                VolumeDefinition.UpdateHeight();
            }
        }
        else
        {
            // Ctrl+G groups the current selection and is checked before the pointer-over-UI test,
            // so it works with the cursor over the menu.
            if (Input.GetKeyDown(KeyCode.G) && (Input.GetKey(KeyCode.LeftControl)|| Input.GetKey(KeyCode.RightControl)))
            {
                agentRenderer.GroupAgents();
            }
            else if (!EventSystem.current.IsPointerOverGameObject())
            {
                // Reached only when the pointer is not over a UI element.
                if (Input.GetMouseButtonDown(0))
                {
                    // Every left click clears the selection first, including Alt clicks that start
                    // a volume.
                    agentRenderer.DeselectAgents();

                    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    {
                        selectingAgents = true;
                        beginDragPos = Input.mousePosition;
                        endDragPos = Input.mousePosition;
                        agentRenderer.HideAllViewPath();
                    }
                    else if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                    {
                        // The mode starts only if the click landed on a usable floor point.
                        creatingVolumeSize = VolumeDefinition.CheckStartClick();
                    }
                    else
                    {
                        AgentSelect.CheckClick();
                    }
                }
                else if (Input.GetMouseButtonDown(1))
                {
                    VolumeDefinition.CheckSelectionClick();
                }
            }

        }
    }

    IEnumerator UpdateUI()
    {
        while (true)
        {
            string positionText = "Single agent not selected";
            string velocityText = "";

            // Shown only for exactly one selected agent; the loop just pulls that one id out of
            // the set.
            if (agentRenderer.selectedAgents.Count == 1)
            {
                Vector3 pos = new Vector3(), vel = new Vector3();
                foreach (int i in agentRenderer.selectedAgents)
                {
                    pos = MovementUtility.GetPos(i);
                    vel = MovementUtility.GetVel(i);
                }

                positionText = "Position: " + pos;
                velocityText = "Velocity: " + vel.magnitude.ToString("0.00");
            }


            agentPositionText.text = positionText;
            agentVelocityText.text = velocityText;
            yield return new WaitForSeconds(0.5f);
        }
    }

    void OnGUI()
    {
        if(selectingAgents)
        {
            float minX = Mathf.Min(beginDragPos.x, endDragPos.x);
            // GUI y grows downward while Input.mousePosition y grows upward, so y is flipped; on a
            // 1080-pixel screen, mouse y 1000 becomes GUI y 80.
            float minY = Mathf.Min(Screen.height - beginDragPos.y, Screen.height - endDragPos.y);
            float width = Mathf.Abs(beginDragPos.x - endDragPos.x);
            // Reduces to the absolute difference of the two mouse y values.
            float height = Mathf.Abs(Screen.height - beginDragPos.y - (Screen.height - endDragPos.y));
            GUI.Box(new Rect(minX, minY, width, height), "");
        }
    }
}
