/*
 * Exposes the obstacles value from the octree utility as a GET response; the module base path
 * makes the route /Obstacles/Bounds.
 */
using Nancy;

namespace VehicleAPI
{
    public class ObstacleModule : NancyModule
    {
        public ObstacleModule() : base("/Obstacles")
        {
            Get["/Bounds"] = parameter =>
            {
                return SpatialPartitioning.OctreeUtility.obstacles;
            };
        }
    }
}
