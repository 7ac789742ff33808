/*
 * Plain pathfinding data: a node's positions, direction, g and f scores, id links, distance and
 * alive flag, plus worker arguments with end point, distance and caster id.
 */
using UnityEngine;

namespace Pathfinding
{
    //struct for holding a nodes information
    public struct JPSNodeInstance
    {
        public Vector3 pos;
        public Vector3 compPos;
        public Vector3 dir;

        public float gScore;
        public float fScore;

        public int inUseID;
        public int prevID;
        public int currentDist;

        public bool isAlive;
    }

    public struct WorkerArgs
    {
        public Vector3 endPoint;
        public Vector3 compPos;
        public float dist;

        public int casterID;
    }
}
