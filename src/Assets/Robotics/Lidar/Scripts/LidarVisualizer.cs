using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is not needed, it just allows you to visualize the LIDAR output at the very end.
/// 
/// This is added to a camera in the scene.
/// </summary>
public class LidarVisualizer : MonoBehaviour
{
    #region Singleton
    private static LidarVisualizer _instance;
    public static LidarVisualizer Instance { get { return _instance; } private set { _instance = value; } }
    #endregion Singleton

    public LidarDataSO lidarData;

    private Dictionary<int, CaptureLidar> lidarsDict;
    private Vector2Int res;
    private Material lrm;

    // Only called in Editor, helps catch bugs with Singletons
    private void OnValidate()
    {
        if (Instance != null && Instance != this) Debug.LogError("Multiple instances of singleton type \"LidarVisualizer\"", gameObject);
        Instance = this;
    }

    void Awake()
    {
        // The first instance to wake keeps the slot. Duplicates are only reported by OnValidate,
        // which runs in the editor.
        if (Instance == null) Instance = this;

        lidarsDict = new Dictionary<int, CaptureLidar>();
        // Camera.onPostRender is static, so this handler runs after every camera renders and must
        // be removed again in OnDestroy.
        Camera.onPostRender += RenderPoints;
    }

    public void addToDict(CaptureLidar a)
    {
        // Dictionary.Add throws if a lidar with the same id is already registered.
        lidarsDict.Add(a.id, a);
    }

    public void removeFromDict(int a)
    {
        lidarsDict.Remove(a);
    }

    void Start()
    {
        // Resolution and material settings are read once here. Later edits to lidarData are not
        // pushed to the material.
        res = lidarData.renderTextureRes;
        lrm = lidarData.lidarRenderMaterial;
        lrm.SetInt("_texWidth", res.x);
        lrm.SetInt("_texHeight", res.y);
        lrm.SetFloat("_maxDist", lidarData.maxDistance);
    }

    void OnDestroy()
    {
        Camera.onPostRender -= RenderPoints;
    }

    void RenderPoints(Camera cam)
    {
        if (!lidarData.displayLidar) return;
        var count = res.x * res.y;
        foreach(var data in lidarsDict)
        {
            lrm.SetVector("_camPos", data.Value.transform.position);
            lrm.SetTexture("_LidarTextures", data.Value.posArray);
            lidarData.lidarRenderMaterial.SetPass(0);
            // Draws res.x * res.y points per instance and one instance per camera. For example,
            // 495 x 100 texels with 4 cameras is 198000 points per lidar.
            Graphics.DrawProcedural(MeshTopology.Points, count, lidarData.numCameras);
        }
    }
}
