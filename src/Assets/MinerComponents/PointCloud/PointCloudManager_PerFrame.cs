/*
 * A single-instance point cloud whose points last only one frame. Points added during a frame are
 * drawn by every camera in that frame. The first add or render in a later frame empties the list.
 */
using UnityEngine;

namespace PointCloud
{
    public class PointCloudManager_PerFrame : PointCloudManager_Base
    {
        public static PointCloudManager_PerFrame Instance { get; protected set; }

        protected override void Awake()
        {
            // The first instance becomes Instance. Any later one destroys this component.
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

        // the frame the points were added in: each camera that renders that frame draws them
        int pointFrame;

        protected override void RenderPoints(Camera cam)
        {

            if (Points.Count < 0)
                return;

            // If nothing was added this frame, the old points are cleared so they are not drawn
            // again. The buffer is rebuilt on every camera render.
            if (pointFrame != Time.frameCount)
                Points.Clear();
            CreateBuffer();
            base.RenderPoints(cam);
        }

        public void AddPoint(ref Point p)
        {
            // The first add in a new frame drops last frame's points and marks this frame as
            // current.
            if (pointFrame != Time.frameCount)
            {
                Points.Clear();
                pointFrame = Time.frameCount;
            }
            Points.Add(p);
        }
    }
}
