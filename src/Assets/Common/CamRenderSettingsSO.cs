/*
 * Holds a camera grid size, each value from 0 to 20, and the render texture the agent cameras
 * share.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CamRenderData", menuName = "DataObjects/CamRenderData", order = 1)]
public class CamRenderSettingsSO : ScriptableObject
{
    [Range(0, 20)]
    public int rows;
    [Range(0, 20)]
    public int columns;
    public RenderTexture rt;
}
