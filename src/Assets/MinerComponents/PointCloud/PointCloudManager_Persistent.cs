/*
 * A point cloud with a fixed number of slots that callers edit by index. AddCapacity grows the
 * slot count, pads the list with default points and rebuilds the GPU buffer. The setters change
 * only the CPU list, so RefreshBuffer must be called to upload the edits.
 */
using UnityEngine;

namespace PointCloud
{
    public class PointCloudManager_Persistent : PointCloudManager_Base
    {
        protected int Capacity;
        public static PointCloudManager_Persistent Instance { get; protected set; }
        

        /// <summary>
        /// Point is a struct and the list hands out copies, so each setter rebuilds the whole Point
        /// and carries over the fields it doesn't change.
        /// </summary>
        public void SetPointColor(int i,Color c)
        {
            Points[i] = new Point() {
                pos = Points[i].pos,
                scale = Points[i].scale,
                color =c
            };
        }

        public void SetPointPos(int i, Vector3 p)
        {
            Points[i] = new Point()
            {
                pos =p,
                scale = Points[i].scale,
                color = Points[i].color
            };
        }

        public void SetPointScale(int i, Vector3 s)
        {
            Points[i] = new Point()
            {
                pos = Points[i].pos,
                color = Points[i].color,
                scale = s,
            };
        }
        public void SetPosColor(int i, Vector3 p, Color c)
        {
            Points[i] = new Point()
            {
                scale = Points[i].scale,
                pos = p,
                color = c
            };
        }

        public void SetPoint(int i, Point p)
        {
            Points[i] = p;
        }

        /// <summary>
        /// Capacity only grows. For example, AddCapacity(10) from 0 adds 10 default points and a
        /// buffer of 10.
        /// </summary>
        public void AddCapacity(int i)
        {
            if(i < 0)
            {
                throw new System.ArgumentException("AddCapacity cannot have a negative argument");
            }
            Capacity += i;
            SetCapacity();
        }

        void SetCapacity()
        {
            Points.Capacity = Capacity;
            // Pads Count up to Capacity, so every slot index below Capacity is valid for the
            // setters.
            for(int i = Points.Count; i < Points.Capacity; ++i)
            {
                Points.Add(new Point());
            }
            // At zero capacity there are no points, so no buffer is created.
            if (Capacity == 0)
                return;
            CreateBuffer();
        }

        // Use this for initialization
        protected override void Awake()
        {
            // Keeps the first instance. Later instances are not removed here.
            if(Instance == null)
            {
                Instance = this;
            }
            base.Awake();
        }

        protected void Start()
        {
            SetCapacity();
        }
    }
}
