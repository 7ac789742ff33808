/*
 * Holds pathfinding state and no methods: a lock object, an integer heap open set, a concurrent
 * closed set of Vector3 positions, a path list and a JPSNodeSoA.
 */
using System.Collections.Generic;
using UnityEngine;
using FlexibleNativeTypes;
using System.Runtime.CompilerServices;
using ConcurrentCollections;
using Pathfinding;
using Unity.Mathematics;

namespace Autonomy
{
    public class TaskPather
    {
        object osLock;
        HeapStuff.IntHeap openSet;
        ConcurrentHashSet<Vector3> closedSet;
        List<Vector3> path;

        public JPSNodeSoA inUse;
    }
    
}
