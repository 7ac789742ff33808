/*
 * Keeps a list of points on the CPU, mirrors it into a ComputeBuffer, and draws them as procedural
 * points after every camera renders. Awake subscribes the draw to Camera.onPostRender and
 * OnDestroy removes it. CreateBuffer must run before drawing, refreshing or clearing, because
 * those all use the buffer bound to the material and compute shader. Subclasses decide when points
 * are added and when the buffer is rebuilt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace PointCloud
{
    public abstract class PointCloudManager_Base : MonoBehaviour
    {
        public Material RenderMat;

        private List<Point> _points;
        public List<Point> Points
        {
            get
            { return _points; }
            private set
            { _points = value; }
        }
        private ComputeBuffer pointBuffer;

        [SerializeField]
        private ComputeShader clearShader;

        protected virtual void Awake()
        {
            Points = new List<Point>();
            pointBuffer = null;
            Camera.onPostRender += RenderPoints;
        }

        protected virtual void InitComputeShader()
        {

            // If no compute shader is assigned, a default one is loaded from Resources.
            if (clearShader == null)
            {
                clearShader = Resources.Load<ComputeShader>("PointCloud/PointCloudCompute");
            }
            clearShader.SetBuffer(0, "pointBuffer", pointBuffer);
        }

        protected void ReleaseBuffers()
        {
            if (pointBuffer != null)
            {
                pointBuffer.Release();
            }
        }

        private void OnDestroy()
        {
            Camera.onPostRender -= RenderPoints;
            ReleaseBuffers();
        }

        protected void CreateBuffer()
        {
            // With no points, no zero-length buffer is made and any earlier buffer is left in
            // place.
            if (Points.Count == 0)
                return;

            if (pointBuffer != null)
            {
                pointBuffer.Dispose();
            }
            // The stride is 40 bytes: a Vector3 position and a Vector3 scale (3 floats each) plus
            // a Color (4 floats), matching Point's fields.
            pointBuffer = new ComputeBuffer(Points.Count, sizeof(float) * 3 * 2 + sizeof(float) * 4);
            pointBuffer.SetData(Points.ToArray());
            RenderMat.SetBuffer("pointBuffer", pointBuffer);
            InitComputeShader();
        }

        protected virtual void RenderPoints(Camera cam)
        {
            DrawPoints();
        }

        protected void DrawPoints()
        {
            RenderMat.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Points, Points.Count);
        }

        public void SetAspectRatio(float aspect)
        {
            RenderMat.SetFloat("_Aspect", aspect);
        }

        /// <summary>
        /// Uploads the list into the existing buffer without resizing it, so the list must not have
        /// outgrown the buffer since CreateBuffer.
        /// </summary>
        public void RefreshBuffer()
        {
            pointBuffer.SetData(Points);
        }

        public void ClearBuffer()
        {
            StartCoroutine(DispatchWait());
        }

        IEnumerator DispatchWait(float waitTime = 0.1f)
        {
            // Runs kernel 0 in groups of 8 points, rounded up, so 20 points give 3 groups. After
            // waiting, it reads the buffer back into Points and uploads it again.
            clearShader.Dispatch(0, (Points.Count + 7) / 8, 1, 1);
            yield return new WaitForSeconds(waitTime);
            Point[] tempArr = new Point[Points.Count];
            pointBuffer.GetData(tempArr);
            Points = new List<Point>(tempArr);
            RefreshBuffer();
        }
    }
}
