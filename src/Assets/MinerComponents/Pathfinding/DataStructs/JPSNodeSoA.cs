/*
 * Holds jump-point-search nodes as a structure of arrays: eight NativeLists, one per node field,
 * all indexed by the same node id. Every Add overload ends in the nine-argument Add, which appends
 * to all eight lists together, so they keep equal length and Count can read it from positions
 * alone. The path-extending overloads set a node's g as SqrMag from the previous node's position
 * plus the previous g, and its f as g plus SqrMag to the end point. The lists use
 * Allocator.TempJob, so Dispose has to be called once the search is over.
 */
using Pathfinding.Util;
using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using UnityEngine;
using FlexibleNativeTypes;

namespace Pathfinding
{
	public struct JPSNodeSoA : IDisposable
	{
		public NativeList<Vector3> positions, compPositions, directions;
		public NativeList<float> gScores, fScores;
		public NativeList<int> inUseIDs, prevIDs, currentDists;
		
		private NativeSemaphore counter;

		/// <summary>
		/// A struct cannot declare a parameterless constructor here, so this one takes a flag whose
		/// value is never read. Each list starts with room for 100 nodes.
		/// </summary>
		public JPSNodeSoA(bool t = true)
        {
			positions = new NativeList<Vector3>(100, Allocator.TempJob);
			compPositions = new NativeList<Vector3>(100, Allocator.TempJob);
			directions = new NativeList<Vector3>(100, Allocator.TempJob);
			gScores = new NativeList<float>(100, Allocator.TempJob);
			fScores = new NativeList<float>(100, Allocator.TempJob);
			inUseIDs = new NativeList<int>(100, Allocator.TempJob);
			prevIDs = new NativeList<int>(100, Allocator.TempJob);
			currentDists = new NativeList<int>(100, Allocator.TempJob);

			counter = new NativeSemaphore(0);
		}

		/// <summary>
		/// Assigns each container field from other rather than allocating new lists.
		/// </summary>
		public JPSNodeSoA(JPSNodeSoA other)
        {
			positions = other.positions;
			compPositions = other.compPositions;
			directions = other.directions;
			gScores = other.gScores;
			fScores = other.fScores;
			inUseIDs = other.inUseIDs;
			prevIDs = other.prevIDs;
			currentDists = other.currentDists;
			counter = other.counter;
		}

		public int Count
        {
			get
            {
				return positions.Count;
            }
        }

		/// <summary>
		/// Gathers one node's fields from the parallel lists. The index must be below Count.
		/// </summary>
		public void GetNodeInstance(int i, out JPSNodeInstance result)
		{
			result = new JPSNodeInstance();
			result.pos = positions[i];
			result.compPos = compPositions[i];
			result.dir = directions[i];
			result.gScore = gScores[i];
			result.fScore = fScores[i];
			result.inUseID = inUseIDs[i];
			result.prevID = prevIDs[i];
			result.currentDist = currentDists[i];
		}

		/// <summary>
		/// Extends a path from the node stored at prevID. It takes the direction and inUseID from
		/// that node and sets currentDist one higher than that node's value.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int Add(ref Vector3 pos, ref Vector3 endPos, ref Vector3 compPos, 
							   int prevID)
		{
			Vector3 prevPos = positions[prevID];
			float newG = JPSNodeUtility.SqrMag(ref prevPos, ref pos) + gScores[prevID];
			float newF = JPSNodeUtility.SqrMag(ref pos, ref endPos) + newG;
			Vector3 dir = directions[prevID];
			int inUse = inUseIDs[prevID];
			int currentDist = currentDists[prevID] + 1;

			return Add(ref pos, ref compPos, ref dir, newG, newF, Count, inUse, currentDist, true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int Add(ref Vector3 pos, ref Vector3 endPos, ref Vector3 compPos, ref JPSNodeInstance prev)
		{
			float newG = JPSNodeUtility.SqrMag(ref prev.pos, ref pos) + prev.gScore;
			float newF = JPSNodeUtility.SqrMag(ref pos, ref endPos) + newG;

			return Add(ref pos, ref compPos, ref prev.dir, newG, newF, Count, prev.inUseID, prev.currentDist + 1, true);
        }

		/// <summary>
		/// Builds a start node: g is 0, so f is just SqrMag to the end, currentDist is 0, and
		/// prevID is -1 to show it has no predecessor.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int Add(ref Vector3 pos, ref Vector3 endPos, ref Vector3 dir)
		{
			int newG = 0;
			float newF = JPSNodeUtility.SqrMag(ref pos, ref endPos) + newG;
			Vector3 compPos = JPSNodeUtility.GenCompPos(ref pos);

			return Add(ref pos, ref compPos, ref dir, newG, newF, Count, -1, 0, true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int Add(ref JPSNodeInstance a)
		{
			return Add(ref a.pos, ref a.compPos, ref a.dir, a.gScore, a.fScore, a.inUseID, a.prevID, a.currentDist, a.isAlive);
		}

		/// <summary>
		/// Returns the new node's index, Count - 1, which is the id the other overloads read back
		/// as prevID. The isAlive argument is not stored.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int Add(ref Vector3 pos, ref Vector3 compPos, ref Vector3 dir, float gScore, float fScore, int inUseID, int prevID, int currentDist, bool isAlive)
		{
			positions.Add(pos);
			compPositions.Add(compPos);
			directions.Add(dir);
			gScores.Add(gScore);
			fScores.Add(fScore);
			inUseIDs.Add(inUseID);
			prevIDs.Add(prevID);
			currentDists.Add(currentDist);

			return Count - 1;
		}

		/// <summary>
		/// Empties every list and the counter but keeps their allocations, so the struct can be
		/// reused before Dispose.
		/// </summary>
		public void Clear()
        {
			positions.Clear();
			compPositions.Clear();
			directions.Clear();
			gScores.Clear();
			fScores.Clear();
			inUseIDs.Clear();
			prevIDs.Clear();
			currentDists.Clear();

			counter.Clear();
        }

		public void Dispose()
        {
			positions.Dispose();
			compPositions.Dispose();
			directions.Dispose();
			gScores.Dispose();
			fScores.Dispose();
			inUseIDs.Dispose();
			prevIDs.Dispose();
			currentDists.Dispose();
			counter.Dispose();
        }
	}
}
