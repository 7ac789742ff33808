using UnityEngine;

namespace PointCloud
{
    public class PointCloudManager_PerFrame : PointCloudManager_Base
    {
        public static PointCloudManager_PerFrame Instance { get; protected set; }

        protected override void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(this);
            }
            base.Awake();
        }

        protected override void RenderPoints(Camera cam)
        {

            if (Points.Count < 0)
                return;

            CreateBuffer();
            base.RenderPoints(cam);
            Points.Clear();
        }

        public void AddPoint(ref Point p)
        {
            Points.Add(p);
        }
    }
}
