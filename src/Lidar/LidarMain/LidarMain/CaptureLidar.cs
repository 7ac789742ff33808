/*
 * Lidar sensor that renders several cameras and turns their depth images into distance and
 * intensity readings on the GPU. Awake builds one camera and render texture per slot from the
 * LidarDataSO asset, two texture arrays, and a csManager wrapper over depthArray. Start registers
 * the sensor with LidarVisualizer and starts an endless coroutine. Each sweep renders the cameras
 * one at a time, optionally also rendering positions, and waits TIME_INCREMENT real seconds
 * between cameras. It then clears the buffers and dispatches the compute pass, which fills the
 * 360-entry output arrays. Each render targets its camera's texture and is then copied into that
 * camera's slice of the arrays.
 */
using System.Collections;
using UnityEngine;

public class CaptureLidar : BaseSensor
{
    static int messageCount = 0;
    public LidarDataSO lidarData;

    #region Camera
    public Camera[] cams;
    public RenderTexture[] rts;
    public Texture2DArray posArray, depthArray;
    #endregion

    csManager compute;
    float[] distanceOutput, intensityOutput;

    float TIME_INCREMENT;
    int NUM_CAM;
    Vector2Int RES;

    private void OnValidate()
    {
        // A zero rate would make TIME_INCREMENT infinite in Awake.
        if (reshRateHz == 0)
            Debug.LogError(" resh Rate cannot be 0", gameObject);
    }

    void OnEnable()
    {
        // OnEnable runs after Awake on an enabled object, so compute already exists by the time
        // its buffer is created here.
        compute.createBuffer();
    }

    void OnDisable()
    {
        compute.releaseBuffer();
    }

    private void Awake()
    {
        // Post-increment of the shared counter, so the first sensor gets id 0.
        id = count++;

        NUM_CAM = lidarData.numCameras;
        cams = new Camera[NUM_CAM];
        rts = new RenderTexture[NUM_CAM];
        RES = lidarData.renderTextureRes;
        posArray = new Texture2DArray(RES.x, RES.y, NUM_CAM, TextureFormat.RGBAHalf, false);
        depthArray = new Texture2DArray(RES.x, RES.y, NUM_CAM, TextureFormat.RGBAHalf, false);

        for (int i = 0; i < NUM_CAM; ++i)
        {
            //init cam
            cams[i] = lidarData.spawnCamera(this.transform, i);
            // The render texture must be created after the camera, because it is assigned as that
            // camera's target.
            setRenderTexture(i);
        }
        distanceOutput = new float[360];
        intensityOutput = new float[360];
        // For example, 10 Hz with 4 cameras gives 1/40 = 0.025 s between cameras, so a full sweep
        // takes about 0.1 s.
        TIME_INCREMENT = 1 / (reshRateHz * NUM_CAM);

        compute = new csManager(lidarData, depthArray);
        compute.setAllParams(transform.position);
        lidarData.setTexture();
    }


    void setRenderTexture(int i)
    {
        //init render texture
        RenderTexture rt = new RenderTexture(RES.x, RES.y, 24, RenderTextureFormat.ARGBHalf);
        // Random write access has to be enabled before Create allocates the texture.
        rt.enableRandomWrite = true;
        rt.Create();
        //set render texture
        cams[i].targetTexture = rt;
        lidarData.setFOV(cams[i]);
        //add to container
        rts[i] = rt;
    }

    void Start()
    {
        LidarVisualizer.Instance.addToDict(this);
        StartCoroutine(captureLIDAR());
    }

    void OnDestroy()
    {
        foreach (var rt in rts)
            rt.Release();
        // Unregisters by the id assigned in Awake.
        LidarVisualizer.Instance.removeFromDict(id);
    }

    /// <summary>
    /// Renders every camera back to back and then runs the compute pass, without the per-camera
    /// delay used by the coroutine.
    /// </summary>
    void depthRender()
    {
        for (int i = 0; i < NUM_CAM; ++i)
        {
            getDepthImage(i);
        }
        csCalc();
    }

    void posRender()
    {
        for (int i = 0; i < NUM_CAM; ++i)
        {
            getPosImage(i);
        }

    }

    void getDepthImage(int i)
    {
        // Each camera is enabled only for its manual render, so it never renders on its own during
        // normal camera rendering.
        cams[i].enabled = true;
        cams[i].RenderWithShader(lidarData.depthShader, "");
        cams[i].enabled = false;
        // Copies element 0, mip 0 of the render texture into slice i of depthArray, which the
        // compute pass reads.
        Graphics.CopyTexture(rts[i], 0, depthArray, i);
    }

    void getPosImage(int i)
    {
        cams[i].enabled = true;
        lidarData.setMatParams(i);
        cams[i].RenderWithShader(lidarData.posShader, "");
        cams[i].enabled = false;
        Graphics.CopyTexture(rts[i], 0, posArray, i);
    }

    void csCalc()
    {
        compute.setCamPos(transform.position);
        // The dispatch uses RES.x / 22 thread groups (integer division) by 1 by NUM_CAM; a width
        // of 440 gives 20 × 1 × NUM_CAM.
        compute.dispatch(0, RES.x / 22, 1, NUM_CAM);

        // Reads the results back into the 360-entry arrays, replacing the previous sweep's values.
        compute.getDistanceData(distanceOutput);
        compute.getIntensityData(intensityOutput);
    }

    //render each camera in turn, then dispatch the compute shader
    IEnumerator taskSplitter()
    {
        //divide calculation by number of cameras
        for (int i = 0; i < NUM_CAM; ++i)
        {
            //render depth data
            getDepthImage(i);

            //render position data for display
            if (lidarData.displayLidar)
            {
                getPosImage(i);
            }

            yield return new WaitForSecondsRealtime(TIME_INCREMENT);
        }
        // Buffers are cleared after every camera slice is rendered and just before the compute
        // pass.
        compute.clearBuffers();
        csCalc();
    }

    IEnumerator captureLIDAR()
    {
        while (true)
        {
            // Yielding on the nested coroutine waits for the whole sweep, so sweeps run one after
            // another and never overlap.
            yield return StartCoroutine(taskSplitter());
        }
    }
}
