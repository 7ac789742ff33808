/*
 * A point-cloud entry holding a position, per-axis scale and colour.
 */
using FlexibleNativeTypes;
using SpatialPartitioning;
using Unity.Jobs;
using UnityEngine;

namespace PointCloud
{
    public struct Point
    {
        public Vector3 pos;
        public Vector3 scale;
        public Color color;
    }
}
