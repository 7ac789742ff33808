/*
 * Selects agents from mouse input. A single click raycasts into the scene and selects the agent
 * whose collider was hit. A drag turns the screen rectangle into a six-plane world-space box and
 * tests every agent position against it in a parallel job. Both paths read the camera, layers,
 * drag positions and agent count from static fields on MouseInputManager, so its Start must have
 * run first. Results go to AgentToRenderers, which highlights agents and turns on their path
 * lines.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using SimulationData;
using JobMovement;

public class AgentSelect
{
    public static void CheckClick()
    {
        RaycastHit hit;
        Ray screenRay = MouseInputManager.cameraObj.ScreenPointToRay(Input.mousePosition);
        // The ray stops at the nearest agent, building or floor collider, and only an agent-layer
        // hit selects, so an agent hidden behind a building cannot be clicked.
        if (Physics.Raycast(screenRay, out hit, Mathf.Infinity, MouseInputManager.colliderLayers)
            && hit.transform.gameObject.layer == MouseInputManager.agentColliderLayer)
        {
            // CompID is used as the agent index, so the collider must be a direct child of the
            // object carrying JPSComponent.
            int agentId = hit.transform.parent.GetComponent<JPSComponent>().CompID;
            AgentToRenderers.Instance.HideAllViewPath();
            AgentToRenderers.Instance.SelectAgent(agentId);
        }
    }

    public static void UpdateDrag()
    {
        // Every drag update clears the selection and rebuilds it, so shrinking the rectangle drops
        // agents that leave it.
        AgentToRenderers.Instance.DeselectAgents();
        // Min and max normalise the rectangle, so dragging in any direction gives the same box.
        float minX = Mathf.Min(MouseInputManager.beginDragPos.x, MouseInputManager.endDragPos.x);
        float minY = Mathf.Min(MouseInputManager.beginDragPos.y, MouseInputManager.endDragPos.y);
        float maxX = Mathf.Max(MouseInputManager.beginDragPos.x, MouseInputManager.endDragPos.x);
        float maxY = Mathf.Max(MouseInputManager.beginDragPos.y, MouseInputManager.endDragPos.y);

        float near = MouseInputManager.cameraObj.nearClipPlane;
        float far = MouseInputManager.cameraObj.farClipPlane;

        // Corner points on the near and far clip planes; seven are enough because each plane needs
        // only three points.
        Vector3 startFront = MouseInputManager.cameraObj.ScreenToWorldPoint(new Vector3(minX, minY, near));
        Vector3 startLeft = MouseInputManager.cameraObj.ScreenToWorldPoint(new Vector3(minX, maxY, near));
        Vector3 startRight = MouseInputManager.cameraObj.ScreenToWorldPoint(new Vector3(maxX, minY, near));
        Vector3 startTopLeft = MouseInputManager.cameraObj.ScreenToWorldPoint(new Vector3(maxX, maxY, near));
        Vector3 endFront = MouseInputManager.cameraObj.ScreenToWorldPoint(new Vector3(minX, minY, far));
        Vector3 endTop = MouseInputManager.cameraObj.ScreenToWorldPoint(new Vector3(minX, maxY, far));
        Vector3 endRight = MouseInputManager.cameraObj.ScreenToWorldPoint(new Vector3(maxX, minY, far));

        NativeArray<Plane> projOnFrustum = new NativeArray<Plane>(6, Allocator.TempJob);
        NativeArray<int> inFrame = new NativeArray<int>(MouseInputManager.agentCount, Allocator.TempJob);

        // Point order fixes each plane's normal, and Execute counts the positive side of every
        // plane as inside, so reordering points flips a face and empties the selection.
        projOnFrustum[0] = new Plane(startLeft, startFront, startRight);
        projOnFrustum[1] = new Plane(endRight, endFront, endTop);
        projOnFrustum[2] = new Plane(endFront, startFront, endTop);
        projOnFrustum[3] = new Plane(startRight, endRight, startTopLeft);
        projOnFrustum[4] = new Plane(endTop, startLeft, startTopLeft);
        projOnFrustum[5] = new Plane(endFront, startRight, startFront);


        InframeJob inframeJob = new InframeJob
        {
            frustum = projOnFrustum,
            inframe = inFrame
        };

        // Batches of 32 agents per worker; Complete blocks until the job ends so inFrame can be
        // read right away.
        JobHandle handle = inframeJob.Schedule(MouseInputManager.agentCount, 32);
        handle.Complete();

        AgentToRenderers.Instance.HideAllViewPath();
        for (var i = 0; i < MouseInputManager.agentCount; i++)
        {
            if (inFrame[i] > 0)
            {
                AgentToRenderers.Instance.SelectAgent(i);
            }
        }

        // Both TempJob arrays are disposed on every call, since this runs each frame while
        // dragging.
        projOnFrustum.Dispose();
        inFrame.Dispose();
    }

    /// <summary>
    /// Marks agent i as 1 only if its position is on the positive side of all six planes; the first
    /// failing plane writes 0 and stops.
    /// </summary>
    struct InframeJob : IJobParallelFor
    {
        [ReadOnly]
        public NativeArray<Plane> frustum;
        [WriteOnly]
        public NativeArray<int> inframe;

        public void Execute(int i)
        {
            for (int j = 0; j < 6; j++)
            {
                if (!frustum[j].GetSide(MovementUtility.GetPos(i)))
                {
                    inframe[i] = 0;
                    return;
                }
            }
            inframe[i] = 1;
        }
    }
}
