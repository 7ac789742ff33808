// Stand-in for the Unity engine (headless, not Unity): cameras project and unproject points but draw
// nothing; render textures stay blank; compute shaders run nothing; materials, meshes, lines and
// texts keep the values they are given; Texture2D keeps a pixel buffer and encodes it to JPEG.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using StbImageWriteSharp;
using Unity.Collections;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public bool orthographic;
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture;

        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPostRender;

        // the enabled camera tagged MainCamera
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        public float aspect
        {
            get { var p = pixelRect; return p.width / p.height; }
        }

        public void Render() => PostRender();
        public void RenderWithShader(Shader shader, string replacementTag) => PostRender();
        internal void PostRender() => Engine.Guard(() => onPostRender?.Invoke(this));

        // camera-space point at depth z for a screen point
        Vector3 Unproject(Vector3 screen, float z)
        {
            Rect p = pixelRect;
            float nx = (screen.x - p.x) / p.width * 2 - 1, ny = (screen.y - p.y) / p.height * 2 - 1;
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector3(nx * halfH * aspect, ny * halfH, z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            transform.position + transform.rotation * Unproject(position, position.z);

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = transform.position + transform.rotation * Unproject(position, nearClipPlane);
            Vector3 dir = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            Rect p = pixelRect;
            float nx = local.x / (halfH * aspect), ny = local.y / halfH;
            return new Vector3(p.x + (nx + 1) / 2 * p.width, p.y + (ny + 1) / 2 * p.height, local.z);
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool isEnabled = true;
        [SerializeField] Material[] materialList = new Material[0];
        public bool enabled { get => isEnabled; set => isEnabled = value; }
        public Material[] materials { get => materialList; set => materialList = value; }
        public Material material
        {
            get
            {
                // Returns the stored material, shared with any other holder, where Unity gives
                // this renderer its own copy; with no materials a new one is made and kept.
                if (materialList.Length == 0) materialList = new[] { new Material((Shader)null) };
                return materialList[0];
            }
            set => materialList = new[] { value };
        }
        public Bounds bounds
        {
            get
            {
                // a text is as wide as its longest line, about half a unit a character at characterSize 1
                var mesh = GetComponent<TextMesh>();
                // Without a TextMesh the box is the position with the lossy scale as its size;
                // Unity uses what the renderer draws.
                if (mesh == null) return new Bounds(transform.position, transform.lossyScale);
                string[] lines = mesh.text.Split('\n');
                var size = new Vector3(lines.Max(l => l.Length) * 0.5f, lines.Length, 0) * mesh.characterSize;
                return new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale));
            }
        }
        /// <summary>
        /// Does nothing; Unity applies the block's values to this renderer.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] points = new Vector3[0];
        public float widthMultiplier = 1;
        public float startWidth = 1;
        public float endWidth = 1;

        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, value);
        }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Length);
            Array.Copy(points, positions, n);
            return n;
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public float characterSize = 1;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Mesh : Object
    {
        Vector3[] vertexList = new Vector3[0], normalList = new Vector3[0];
        public Vector3[] vertices { get => (Vector3[])vertexList.Clone(); set => vertexList = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])normalList.Clone(); set => normalList = (Vector3[])value.Clone(); }
    }

    // keeps the values it is given
    public class Material : Object
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// The shader is ignored; Unity keeps it on the material.
        /// </summary>
        public Material(Shader shader) { }
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInt(string name, int value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetBuffer(string name, ComputeBuffer value) => values[name] = value;
        public bool SetPass(int pass) => true;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void Clear() => values.Clear();
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
    }

    // dispatches run nothing
    public class ComputeShader : Object
    {
        readonly List<string> kernels = new List<string>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public int FindKernel(string name)
        {
            // Any name is added and gets the next index (first 0, second 1, a repeat its old one);
            // Unity throws for a kernel the shader lacks.
            if (!kernels.Contains(name)) kernels.Add(name);
            return kernels.IndexOf(name);
        }
        public void SetInt(string name, int value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetTexture(int kernel, string name, Texture value) => values[kernel + name] = value;
        public void SetBuffer(int kernel, string name, ComputeBuffer value) => values[kernel + name] = value;
        public void Dispatch(int kernel, int x, int y, int z) { }
    }

    // keeps what SetData gave it
    public sealed class ComputeBuffer : IDisposable
    {
        IList data;
        /// <summary>
        /// count and stride are ignored; SetData keeps as many elements as it is given, where
        /// Unity's buffer has a fixed size.
        /// </summary>
        public ComputeBuffer(int count, int stride) { }
        public void SetData(Array array) => data = (IList)array.Clone();
        public void SetData<T>(List<T> list) => data = list.ToArray();
        public void GetData(Array array)
        {
            if (data == null) return;
            for (int i = 0; i < Math.Min(array.Length, data.Count); i++) array.SetValue(data[i], i);
        }
        public void Release() => data = null;
        public void Dispose() => Release();
    }

    public enum TextureFormat { ARGB32 = 5, RGBAHalf = 17 }
    public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2 }
    public enum MeshTopology { Points = 5 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        // the pixels, four bytes each; nothing renders into them here
        internal byte[] pixels = new byte[0];
        protected void Allocate(int w, int h)
        {
            width = w;
            height = h;
            pixels = GC.AllocateArray<byte>(Math.Max(0, w * h * 4), pinned: true);
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) => Allocate(width, height);
        /// <summary>
        /// The format and mipChain are ignored: four bytes a pixel even for RGBAHalf, which Unity
        /// stores in eight.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Allocate(width, height);
        public IntPtr GetNativeTexturePtr() => Marshal.UnsafeAddrOfPinnedArrayElement(pixels, 0);
        // the pixel buffer itself, as bytes
        public NativeArray<T> GetRawTextureData<T>() where T : struct => new NativeArray<T> { items = (T[])(object)pixels };
        public void LoadRawTextureData(NativeArray<byte> data) => Array.Copy(data.ToArray(), pixels, Math.Min(data.Length, pixels.Length));
        public void Apply() { }
        public byte[] EncodeToJPG()
        {
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream, 75);
            return stream.ToArray();
        }
    }

    public class Texture2DArray : Texture
    {
        /// <summary>
        /// Layers are stacked in one buffer, so height reports height times depth (64 by 64 with
        /// depth 3 gives 192); Unity keeps them apart.
        /// </summary>
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain) => Allocate(width, height * depth);
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public bool enableRandomWrite;
        public bool useMipMap;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
        public bool Create()
        {
            Allocate(width, height);
            return true;
        }
        public void Release() => pixels = new byte[0];
    }

    public static class Graphics
    {
        public static void DrawProcedural(MeshTopology topology, int vertexCount, int instanceCount = 1) { }
        public static void CopyTexture(Texture src, int srcElement, Texture dst, int dstElement)
        {
            // srcElement is ignored; all of src goes to slice dstElement, e.g. a 4 by 4 src (n =
            // 64) into slice 2 starts at byte 128.
            int n = src.width * src.height * 4;
            if (src.pixels.Length >= n && dst.pixels.Length >= n * (dstElement + 1))
                Array.Copy(src.pixels, 0, dst.pixels, n * dstElement, n);
        }
    }

    public class Sprite : Object { }

    public enum CursorMode { Auto, ForceSoftware }
    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Engine.CursorTexture = texture;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    // keeps what OnGUI draws for the player's screen dump
    public static class GUI
    {
        public static void Box(Rect position, string text) => Engine.gui.Add("box " + text);
        public static void Label(Rect position, string text, GUIStyle style) => Engine.gui.Add(text);
    }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        readonly Texture texture;
        internal AsyncGPUReadbackRequest(Texture texture) { this.texture = texture; }
        public int width => texture.width;
        public int height => texture.height;
        /// <summary>
        /// layer is ignored: all the texture's bytes are cast to T.
        /// </summary>
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct =>
            new NativeArray<T>(MemoryMarshal.Cast<byte, T>(texture.pixels).ToArray(), Allocator.Temp);
    }

    // hands the texture's bytes to the callback at the end of the frame
    public static class AsyncGPUReadback
    {
        /// <summary>
        /// mipIndex and dstFormat are ignored, and the request reads the texture's bytes when
        /// GetData runs, not when it was requested.
        /// </summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            var request = new AsyncGPUReadbackRequest(src);
            Engine.AtEndOfFrame(() => callback(request));
            return request;
        }
    }
}
