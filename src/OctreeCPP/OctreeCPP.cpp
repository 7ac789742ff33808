// libOctreeCPP: the native side of the exploration octree. It keeps a copy of the octree that C# builds
// (OctreeUtility calls it from the exploration jobs) and marks exploration cells along rays, hands out the
// closest unexplored cell, and tests segments against the obstacles.
#include <algorithm>
#include <cmath>
#include <cstdint>
#include <cstdlib>
#include <limits>
#include <vector>

namespace
{
    struct Vec3 { float x, y, z; };
    struct Bounds { Vec3 center, extents; };
    struct Ray { Vec3 origin, direction; };
    struct ToFind { Vec3 point; int index; };

    // the layout of FlexibleNativeTypes.NativeIntHashset, shared with C#
    struct IntSet { int* items; int count; int capacity; };

    // TreeBitData: level in the low four bits, then HasChildren, CelActive, Explored, Considered
    const uint8_t LevelMask = 0x0F, HasChildren = 0x10, CelActive = 0x20, Explored = 0x40;

    struct Octree
    {
        std::vector<Bounds> octants;
        std::vector<uint8_t> bits;
        std::vector<Bounds> obstacles;
        std::vector<std::vector<int>> contained;
        int octantCapacity;
        int layers;
    };

    int ChildIndex(int index) { return std::max(1, index * 8 + 1); }

    float Axis(const Vec3& v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

    float Distance(const Vec3& a, const Vec3& b)
    {
        float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
        return std::sqrt(dx * dx + dy * dy + dz * dz);
    }

    // slab test: the part [enter, exit] of the line origin + t * direction inside the box
    bool Clip(const Bounds& b, const Vec3& origin, const Vec3& direction, float& enter, float& exit)
    {
        enter = -std::numeric_limits<float>::infinity();
        exit = std::numeric_limits<float>::infinity();
        for (int axis = 0; axis < 3; axis++)
        {
            float o = Axis(origin, axis), d = Axis(direction, axis);
            float lo = Axis(b.center, axis) - Axis(b.extents, axis), hi = Axis(b.center, axis) + Axis(b.extents, axis);
            if (d == 0)
            {
                if (o < lo || o > hi) return false;
                continue;
            }
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            if (t1 > t2) std::swap(t1, t2);
            enter = std::max(enter, t1);
            exit = std::min(exit, t2);
            if (enter > exit) return false;
        }
        return true;
    }

    bool Contains(const IntSet* set, int item)
    {
        for (int i = 0; i < set->count; i++)
            if (set->items[i] == item) return true;
        return false;
    }

    void Add(IntSet* set, int item)
    {
        if (Contains(set, item)) return;
        if (set->count == set->capacity)
        {
            set->capacity = std::max(16, set->capacity * 2);
            set->items = static_cast<int*>(std::realloc(set->items, sizeof(int) * set->capacity));
        }
        set->items[set->count++] = item;
    }

    void Remove(IntSet* set, int item)
    {
        for (int i = 0; i < set->count; i++)
            if (set->items[i] == item)
            {
                set->items[i] = set->items[--set->count];
                return;
            }
    }

    // the member of the set whose octant centre is closest to the point, within maxDistance; -1 if none
    int Closest(const Octree* tree, const IntSet* set, const Vec3& point, float maxDistance)
    {
        int best = -1;
        float bestDistance = maxDistance;
        for (int i = 0; i < set->count; i++)
        {
            float d = Distance(tree->octants[set->items[i]].center, point);
            if (d <= bestDistance)
            {
                bestDistance = d;
                best = set->items[i];
            }
        }
        return best;
    }

    ToFind Found(const Octree* tree, int index, const Vec3& point)
    {
        return ToFind{ index >= 0 ? tree->octants[index].center : point, index };
    }

    // Exploration cells are the active octants at the exploration layer, or leaves above it. A cell the ray
    // enters before the hit is explored; one it reaches behind the hit, unexplored and unclaimed, is unexplored.
    void Explore(const Octree* tree, int index, const Ray& ray, float dist, int layer, uint8_t* bitData,
                 IntSet* explored, IntSet* unexplored, IntSet* limbo)
    {
        uint8_t bits = tree->bits[index];
        float enter, exit;
        if (!(bits & CelActive) || !Clip(tree->octants[index], ray.origin, ray.direction, enter, exit) || exit < 0)
            return;

        if ((bits & LevelMask) < layer && (bits & HasChildren))
        {
            int child = ChildIndex(index);
            for (int i = 0; i < 8; i++)
                Explore(tree, child + i, ray, dist, layer, bitData, explored, unexplored, limbo);
            return;
        }

        if (std::max(enter, 0.0f) < dist)
        {
            bitData[index] |= Explored;
            Add(explored, index);
            Remove(unexplored, index);
            Remove(limbo, index);
        }
        else if (!(bitData[index] & Explored) && !Contains(limbo, index))
        {
            Add(unexplored, index);
        }
    }
}

extern "C"
{
    void* CopyOctreeToCPP(int capacity, uint8_t octantCapacity, uint8_t layers, Bounds* octantBounds,
                          int boundCapacity, Bounds* containedBoundsArr, int** containedBounds, int* boundLength,
                          uint8_t* bitDataArr)
    {
        auto* tree = new Octree();
        tree->octantCapacity = octantCapacity;
        tree->layers = layers;
        tree->octants.assign(octantBounds, octantBounds + capacity);
        tree->bits.assign(bitDataArr, bitDataArr + capacity);
        tree->obstacles.assign(containedBoundsArr, containedBoundsArr + boundCapacity);
        tree->contained.resize(capacity);
        for (int i = 0; i < capacity; i++)
            if (containedBounds[i] != nullptr && boundLength[i] > 0)
                tree->contained[i].assign(containedBounds[i], containedBounds[i] + boundLength[i]);
        return tree;
    }

    void DeleteOctree(void* octree)
    {
        delete static_cast<Octree*>(octree);
    }

    void RayIntersectExplore(Ray ray, float dist, int expLayer, void* octree, uint8_t* bitData,
                             IntSet* explored, IntSet* unexplored, IntSet* limbo)
    {
        Explore(static_cast<Octree*>(octree), 0, ray, dist, expLayer, bitData, explored, unexplored, limbo);
    }

    // the closest unexplored cell, moved to limbo; else the closest cell in limbo; else index -1
    ToFind FindClosestUnexploredTiered(void* octree, Vec3 point, IntSet* unexplored, IntSet* limbo)
    {
        auto* tree = static_cast<Octree*>(octree);
        const float any = std::numeric_limits<float>::infinity();
        int index = Closest(tree, unexplored, point, any);
        if (index >= 0)
        {
            Remove(unexplored, index);
            Add(limbo, index);
            return Found(tree, index, point);
        }
        return Found(tree, Closest(tree, limbo, point, any), point);
    }

    // the closest unexplored cell within distThresh, else index -1
    ToFind FindClosestUnexplored(void* octree, Vec3 point, IntSet* unexplored, IntSet* limbo, float distThresh)
    {
        auto* tree = static_cast<Octree*>(octree);
        return Found(tree, Closest(tree, unexplored, point, distThresh), point);
    }

    void FreeOutput(void* holder)
    {
        std::free(holder);
    }

    // true when the segment from a to b meets no obstacle
    int LineCast(Vec3 a, Vec3 b, void* octree)
    {
        Vec3 d{ b.x - a.x, b.y - a.y, b.z - a.z };
        float enter, exit;
        for (const Bounds& obstacle : static_cast<Octree*>(octree)->obstacles)
            if (Clip(obstacle, a, d, enter, exit) && enter <= 1 && exit >= 0)
                return 0;
        return 1;
    }
}
