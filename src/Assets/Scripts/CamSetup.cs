/*
 * Sets up one agent camera. It takes the agent's id, aims the camera at the shared render texture,
 * and places its viewport in a grid tile. The camera is then disabled, so it draws only when
 * CamManager calls Render on it.
 */
using UnityEngine;

[RequireComponent(typeof(AgentIdComponent))]
public class CamSetup : MonoBehaviour
{
    int _id;
    public int CamID
    {
        get
        { return _id; }
        private set
        { _id = value; }
    }

    public CamRenderSettingsSO data;
    [HideInInspector]
    public Camera cam;

    void Awake()
    {
        cam = transform.GetComponentInChildren<Camera>();
        AgentIdComponent a = GetComponent<AgentIdComponent>();
        CamID = a.compId;
        cam.targetTexture = data.rt;
    }

    void Start()
    {
        int idx = CamID % data.columns;
        int idy = CamID / data.columns;

        // Tiles use columns on both axes. With 4 columns, CamID 6 gives idx 2 and idy 1, so the
        // rect is (0.5, 0.25, 0.25, 0.25).
        cam.rect = new Rect((float)idx / data.columns, (float)idy / data.columns, 1.0f / data.columns, 1.0f / data.columns);
        cam.enabled = false;
    }
}
