/*
 * Renders the agents' cameras into one shared render texture, a fixed number per frame, and turns
 * GPU frames into JPG bytes on request. Callers queue work on two concurrent queues. Update
 * renders its share of cameras and then takes at most one item from each queue. A plain Action
 * reads back the whole shared texture. A CamPerIDArgs renders one camera alone at a chosen size.
 * In both cases the JPG ends up in bytes before the caller's callback runs.
 */
using System.Collections.Concurrent;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine.Rendering;
using System;

/// <summary>
/// One queued request: which camera to capture, the output size in pixels, and the callback to run
/// once bytes holds the JPG.
/// </summary>
public struct CamPerIDArgs
{
    readonly public int id;
    readonly public Action command;
    readonly public int height;
    readonly public int width;

    public CamPerIDArgs(Action _command, int _id, int _height, int _width)
    {
        height = _height;
        width = _width;
        this.id = _id;
        command = _command;
    }
}
public class CamManager : MonoBehaviour
{
    static public CamManager Instance { get; private set; }

    public int agentsPerFrame;
    private CamSetup[] agentCameras;

    public RenderTexture rt;
    Texture2D tempTex;
    [HideInInspector]
    public byte[] bytes;
    [HideInInspector]
    public NativeArray<byte> nbytes;

    int offset = 0;
    int width, height;


    public ConcurrentQueue<Action> command;
    public ConcurrentQueue<CamPerIDArgs> perIDCommands;

    /// <summary>
    /// Copies each Color32 into four consecutive bytes, so pixel 3 lands at bytes 12 to 15.
    /// </summary>
    public struct ColorToByte : IJobParallelFor
    {
        public NativeArray<byte> byteArr;
        public NativeArray<Color32> colorArr;
        public const int STRIDE = 4;
        public unsafe void Execute(int index)
        {
            int nindex = STRIDE * index;

            Color32 color = colorArr[index];
            UnsafeUtility.CopyStructureToPtr(ref color, (byte*)byteArr.GetUnsafePtr() + nindex);
        }
    }

    private void Awake()
    {
        Instance = this;
        tempTex = new Texture2D(rt.width, rt.height);
        height = rt.height;
        width = rt.width;
        // Sized for raw 4-byte pixels here, but every readback replaces this array with the
        // encoded JPG, whose length varies.
        bytes = new byte[rt.width * rt.height * ColorToByte.STRIDE];
        command = new ConcurrentQueue<Action>();
        perIDCommands = new ConcurrentQueue<CamPerIDArgs>();
    }
    void Start()
    {
        agentCameras = FindObjectsOfType<CamSetup>();
        // Sorting by CamID lets a request's id index agentCameras directly when the ids run 0 to
        // n-1.
        Array.Sort(agentCameras, (x, y) => (x.CamID).CompareTo(y.CamID));
    }

    void Update()
    {
        // Round-robin over the cameras. With 20 cameras and agentsPerFrame 5, frames render
        // cameras 0-4, 5-9, 10-14, 15-19 and then wrap to 0-4.
        int target = offset + agentsPerFrame;
        while (offset < target)
        {
            int index = offset % agentCameras.Length;
            agentCameras[index].cam.Render();
            offset += 1;
        }

        Action a;
        // Only one command per queue is started each frame, so a backlog drains one item at a
        // time.
        if (!command.IsEmpty && command.TryDequeue(out a))
        {
            WaitForAsync(a);
        }

        CamPerIDArgs cpiA;
        if (!perIDCommands.IsEmpty && perIDCommands.TryDequeue(out cpiA))
        {
            WaitForAsyncPerID(cpiA);
        }
    }
    void RequestBytesToJPG(ref AsyncGPUReadbackRequest request)
    {
        // The raw readback is kept in nbytes, loaded into a throwaway ARGB32 texture, and encoded
        // to JPG so the callback can read bytes.
        nbytes = request.GetData<byte>(0);

        Texture2D t = new Texture2D(request.width, request.height, TextureFormat.ARGB32, false);
        t.LoadRawTextureData(nbytes);
        t.Apply();
        bytes = t.EncodeToJPG();
        Destroy(t);
    }
    void WaitForAsync(Action action)
    {
        void onReadback(AsyncGPUReadbackRequest request)
        {
            try
            {
                RequestBytesToJPG(ref request);
            }
            finally
            {
                // The callback runs in finally, so a waiting caller is still released if encoding
                // throws.
                action?.Invoke();
            }
        };
        AsyncGPUReadback.Request(rt, 0, TextureFormat.ARGB32, onReadback);
    }
    void WaitForAsyncPerID(CamPerIDArgs args)
    {
        Camera cam = agentCameras[args.id].cam;
        var tempRect = cam.rect;
        // Gives the camera the full viewport for this capture, instead of its grid tile, so it
        // fills the whole temporary texture.
        cam.rect = new Rect(0, 0, 1, 1);
        RenderTexture tempRT = new RenderTexture(args.width, args.height, rt.depth, RenderTextureFormat.ARGB32);
        tempRT.useMipMap = false;
        tempRT.Create();
        cam.targetTexture = tempRT;
        cam.Render();

        // The rect and target are restored right after the render, so the next round-robin pass
        // draws this camera into its tile again.
        cam.rect = tempRect;
        cam.targetTexture = rt;
        void onReadback(AsyncGPUReadbackRequest request)
        {
            try
            {
                RequestBytesToJPG(ref request);
            }
            finally
            {
                args.command?.Invoke();
                // The temporary texture is released only once its readback has finished, because
                // the GPU reads from it until then.
                tempRT.Release();
                Destroy(tempRT);
            }
        };
        AsyncGPUReadback.Request(tempRT, 0, TextureFormat.ARGB32, onReadback);
        
    }
}
