using System.Linq;
using UnityEngine;
using UnityEngine.Jobs;
using Unity.Collections;
using Unity.Jobs;

/// <summary>
/// This class encapsulates all of the aspects of managing the comput shader used
/// for LIDAR processing within unity.
/// </summary>
public class csManager
{
    readonly private ComputeShader cs;
    readonly private LidarDataSO lidarData;

    //compute buffers for storing data
    private ComputeBuffer distanceBuffer;
    private ComputeBuffer intenseBuffer;

    //texture array for converting rendered textures in shader
    private Texture2DArray texArr;

    /// <summary>
    /// A new csManager, creates its buffers
    /// </summary>
    /// <param name="_lidarData"></param>
    /// <param name="_tArr"></param>
    public csManager(LidarDataSO _lidarData, Texture2DArray _tArr)
    {
        lidarData = _lidarData;
        cs = lidarData.distanceCalculator;
        texArr = _tArr;
        createBuffer();
    }

    /// <summary>
    /// This needs to be initialized before other calls are used
    /// </summary>
    public void createBuffer()
    {
        Vector2Int resolution = lidarData.renderTextureRes;

        // The null checks make repeat calls keep the existing buffers instead of allocating again.
        if (distanceBuffer == null)
        {
            // Both buffers hold 360 floats. Arrays passed to getDistanceData or getIntensityData
            // should be that long.
            distanceBuffer = new ComputeBuffer(360, sizeof(float));
        }

        if (intenseBuffer == null)
        {
            intenseBuffer = new ComputeBuffer(360, sizeof(float));
        }
    }

    /// <summary>
    /// Releases all buffer data
    /// </summary>
    public void releaseBuffer()
    {
        // Release leaves the fields non-null, so createBuffer will not rebuild them afterwards.
        distanceBuffer.Release();
        intenseBuffer.Release();
    }

    /// <summary>
    /// Sets all of the paramaters on the compute shader. Needs to be called before any processing is done
    /// </summary>
    public void setAllParams(Vector3 camPos)
    {
        Vector2Int resolution = lidarData.renderTextureRes;
        cs.SetInt("_width", resolution.x);
        cs.SetInt("_height", resolution.y);
        cs.SetInt("_depth", lidarData.numCameras);
        cs.SetFloat("_zeroConst", 0);
        cs.SetFloat("_maxDist", lidarData.maxDistance);
        cs.SetVector("_CamPos", camPos);

        // Kernel names must match the ones declared in the compute shader.
        int kernel = cs.FindKernel("CSMain");
        int clearBuffsKernel = cs.FindKernel("ClearBuffers");
        // Only CSMain reads the texture array. ClearBuffers gets just the two buffers.
        cs.SetTexture(kernel, "_LidarTextures", texArr);
        cs.SetBuffer(kernel, "_distances", distanceBuffer);
        cs.SetBuffer(kernel, "_intensity", intenseBuffer);
        // ClearBuffers binds the same buffers as CSMain, so clearing resets exactly what CSMain
        // writes.
        cs.SetBuffer(clearBuffsKernel, "_distances", distanceBuffer);
        cs.SetBuffer(clearBuffsKernel, "_intensity", intenseBuffer);
    }

    public void setCamPos(Vector3 camPos)
    {
        // Updates only the camera position. Every other parameter keeps the value from
        // setAllParams.
        cs.SetVector("_CamPos", camPos);
    }

    /// <summary>
    /// clears the compute buffers to be all 0. This ensures that the results are
    /// the min distance computed.
    /// </summary>
    public void clearBuffers()
    {
        // Dispatches kernel index 1 rather than a looked-up index, so ClearBuffers must be kernel
        // 1. It runs 360 groups on x.
        cs.Dispatch(1, 360, 1, 1);
    }

    /// <summary>
    /// Wrapper function to dispatch the compute shader
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="z"></param>
    public void dispatch(int kernal, int x, int y, int z)
    {
        cs.Dispatch(kernal, x, y, z);
    }

    /// <summary>
    /// Retrieves the distance data from the compute buffer
    /// </summary>
    public void getDistanceData(float[] arr)
    {
        distanceBuffer.GetData(arr);
    }

    /// <summary>
    /// Retrieves the insensity data from the compute buffer
    /// </summary>
    public void getIntensityData(float[] arr)
    {
        intenseBuffer.GetData(arr);
    }
}
