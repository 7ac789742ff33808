using UnityEngine;


/// <summary>
/// This Scriptable object contians all of the parameters and logic needed to create a
/// LIDAR sensor. This object inherits from ScriptableObject and as such needs to be 
/// generated in the inspector as an asset.
/// </summary>
[CreateAssetMenu(fileName = "Lidar settings", menuName = "Sensor Data/LIDAR Settings", order = 1)]
public class LidarDataSO : ScriptableObject
{
    //resolution of the textures in each of the cameras
    public Vector2Int renderTextureRes;

    //for debugging / visualization, keeping it here for OnValidate reference
    public bool displayLidar;

    //The max distance that the LIDAR will process
    public float maxDistance;

    //The number of camera rigs to use in a round. This will divide the textureRes by the 
    //number of cameras to generate the final width of the render textures.
    public int numCameras;

    //The shader to use to render the textures. 
    public Shader depthShader;

    public Shader posShader;
    
    //Noise applied to the final LIDAR output
    public Texture2D noiseTex;

    //The Compute Shader used to process all of the textures and calculate
    //distances, intensities, etc.
    public ComputeShader distanceCalculator;

    public Material lidarRenderMaterial;

    //The camera prefab
    public GameObject camPrefab;

    /// <summary>
    /// Angle each camera covers so that numCameras cameras together span a full turn, e.g. 4
    /// cameras give 90 degrees each.
    /// </summary>
    private float getDegree()
    {
        return 360.0f / numCameras;
    } 

    /// <summary>
    /// Yaw for camera i around the parent's up axis, e.g. with 4 cameras camera 2 turns 180
    /// degrees.
    /// </summary>
    public float getRotation(int i)
    {
        return getDegree() * i;
    }

    private void OnEnable()
    {
        // Overwrites the width set in the inspector with an equal share per camera, e.g. 1980 / 4
        // = 495 pixels, with integer division dropping any remainder. The guard skips the division
        // when numCameras is zero or negative.
        if (numCameras > 0)
            renderTextureRes.x = 1980 / numCameras;
        Shader.SetGlobalTexture("_NoiseTex", noiseTex);
    }

    public void setTexture()
    {
        Shader.SetGlobalTexture("_NoiseTex", noiseTex);
    }

    //Generates random noise params for the given camera. If you want consistent LIDAR
    //remove this call.
    public void setMatParams(int i)
    {
        Shader.SetGlobalFloat("_NoiseScale", UnityEngine.Random.Range(0.0f, Random.value));
        Shader.SetGlobalFloat("_NoiseEffect", UnityEngine.Random.Range(0.0f, UnityEngine.Random.value));
    }

    /// <summary>
    /// Here be Dragons
    /// 
    /// This function computes the field of view given the above paramaters. This is 
    /// somewhat confusing and uses some funcky customization to get the FOV correct. It
    /// would be much easier to just specify the FOV lol. 
    /// </summary>
    /// <param name="cam"></param>
    public void setFOV(Camera cam)
    {
        // Camera.fieldOfView is vertical, so the horizontal slice from getDegree is converted with
        // vertical = 2 * atan(tan(horizontal / 2) / aspect). Example: 90 degrees at aspect 2 gives
        // 2 * atan(0.5), about 53.1 degrees.
        float deg = getDegree() * Mathf.Deg2Rad;

        float temp = Mathf.Tan(deg * 0.5f) / (cam.aspect);
        float at = Mathf.Atan(temp) * 2.0f;
        float f = at * Mathf.Rad2Deg;
        cam.fieldOfView = f;
    }

    //Spawns a new camera for a LIDAR automatically filling in the field of view. This also
    //needs to be called before any other function.
    public Camera spawnCamera(Transform parent, int i)
    {
        // The camera is parented first so the rotation below turns it in place around the parent's
        // up axis.
        GameObject cam = GameObject.Instantiate(camPrefab, parent);
        cam.transform.Rotate(parent.up, getRotation(i));
        return cam.GetComponent<Camera>();
    }
}
