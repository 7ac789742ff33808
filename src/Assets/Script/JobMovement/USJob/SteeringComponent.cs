/*
 * Steers one agent each frame while its shared wait data marks it as moving. It casts rays in five
 * directions built from its velocity, finds the nearest obstacle hit and the nearest neighbor in
 * range, and bends the agent's entry in the shared acceleration list away from them.
 * SteeringSetupJob feeds two branches. One is CreateRayCastJob, then the batched RaycastCommand,
 * then CheckRayCastJob; the other is CheckNeighborJob. ChangeAccJob waits on both branches. The
 * persistent single-slot and five-slot native arrays carry results between stages. LateUpdate
 * completes the chain in the same frame, and OnDestroy completes it before disposing.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

[RequireComponent(typeof(AgentIdComponent))]
public class SteeringComponent : MonoBehaviour
{
    #region Statics

	/// <summary>
	/// Decremented once per destroyed component in OnDestroy.
	/// </summary>
	public static int counter; //Object Counter
    #endregion
    #region NativeCollections

    NativeArray<RaycastCommand> rayCommands; //RayCast Commands
    NativeArray<RaycastHit> rayHits; //Store raycast hit
    /// <summary>
    /// Single slot, written only when a ray hits, so it can hold an earlier frame's point;
    /// ChangeAccJob reads it only when redirect[0] is 1.
    /// </summary>
    NativeArray<Vector3> closestHitPoint;
    /// <summary>
    /// Five probe directions: index 0 is forward and indexes 1 to 4 are the diagonals; ChangeAccJob
    /// uses index 0.
    /// </summary>
    NativeArray<Vector3> direction;
    NativeArray<int> redirect; //If the agent is redirected.
    NativeArray<Vector3> closestNeighborPos;
    /// <summary>
    /// 0/1 flag for whether a neighbor lies within checkRange; closestNeighborPos is meaningful
    /// only when it is 1.
    /// </summary>
    NativeArray<int> hitNeighbor;
    #endregion
    #region JobHandles
    JobHandle createCastHandle;
    JobHandle castHandle;
    JobHandle checkHandle; //CheckRayCast Handle
    JobHandle checkNeighborHandle; //CheckNeighbor Handle
    /// <summary>
    /// Last handle in the chain; completing it also completes every job it depends on.
    /// </summary>
    JobHandle changeAccHandle;
    #endregion
    #region Debug Variables

    /*
     * Finds the closest hit of component and determines whether to redirect the object.
     */
    /// <summary>
    /// Layers hit by the raycasts.
    /// </summary>
    public LayerMask collisionMask;
    /// <summary>
    /// Maximum distance to check if neighbors are close.
    /// </summary>
    public float checkRange = 3;
    /// <summary>
    /// Set only in frames where Update scheduled the chain, so LateUpdate completes jobs only in
    /// those frames.
    /// </summary>
    private bool needsCompletion = false;
    #endregion
    /// <summary>
    /// Index into the shared MovementUtility velocity, position, acceleration and wait arrays and
    /// into the neighbor masks.
    /// </summary>
    private int compID;
    
    void Start()
    {

        compID = GetComponent<AgentIdComponent>().compId;
        //ray
        rayCommands = new NativeArray<RaycastCommand>(5, Allocator.Persistent);
        // Five entries match the five probe directions and the fixed five-iteration loop in
        // CheckRayCastJob.
        rayHits = new NativeArray<RaycastHit>(5, Allocator.Persistent);
        closestHitPoint = new NativeArray<Vector3>(1, Allocator.Persistent);
        closestHitPoint[0] = Vector3.zero;
        direction = new NativeArray<Vector3>(5, Allocator.Persistent);
        redirect = new NativeArray<int>(1, Allocator.Persistent);
        closestNeighborPos = new NativeArray<Vector3>(1, Allocator.Persistent);
        hitNeighbor = new NativeArray<int>(1, Allocator.Persistent);
        closestNeighborPos[0] = Vector3.zero;
        hitNeighbor[0] = 0;
        
    }

    // Check if moving. 
    void Update()
    {
        // When the agent is not moving, nothing is scheduled and the previous acceleration is left
        // unchanged.
        if (!JobMovement.MovementUtility.waitData[compID].Moving) return;
        needsCompletion = true;
        var steeringSetupJob = new SteeringSetupJob
        {
            direction = direction,
            redirect = redirect,
            hitNeighbor = hitNeighbor,
            tForward = transform.forward,
            tRight = transform.right,
            tUp = transform.up,
            compID = compID
        };

        var createRayCastJob = new CreateRayCastJob
        {
            commands = rayCommands,
            dir = direction,
            pos = transform.position,
            mask = collisionMask,
            checkArea = checkRange
        };

        var checkRayCastJob = new CheckRayCastJob
        {
            hits = rayHits,
            closestHitPoint = closestHitPoint,
            redirect = redirect,
            pos = transform.position,
        };

        var checkNeighborJob = new CheckNeighborJob
        {
            neighborMask = NeighborUtility.NeighborMask,
            posArr = JobMovement.MovementUtility.posData,
            closestNeighborPos = closestNeighborPos,
            hitNeighbor = hitNeighbor,
            id = compID,
            threshold = checkRange,
        };

        var changeAccJob = new ChangeAccJob
        {
            id = compID,
            closestHitPoint = closestHitPoint,
            acc = JobMovement.MovementUtility.accData,
            redirect = redirect,
            pos = transform.position,
            directions = direction,
            checkArea = checkRange,
            closestNeighborPos = closestNeighborPos,
            hitNeighbor = hitNeighbor
        };

        
        
        // The setup job runs first because it resets both flags and writes the directions the
        // later jobs read.
        var steeringSetupHandle = steeringSetupJob.Schedule();
        
        // One iteration per direction, all five in a single batch.
        createCastHandle = createRayCastJob.Schedule(5, 5, steeringSetupHandle);
        // Writes one RaycastHit per command into rayHits, in the same order as the directions.
        castHandle = RaycastCommand.ScheduleBatch(rayCommands, rayHits, 5, createCastHandle);
        checkHandle = checkRayCastJob.Schedule(castHandle);

        // The neighbor check depends only on setup, so it can run alongside the raycast branch.
        checkNeighborHandle = checkNeighborJob.Schedule(steeringSetupHandle);

        // ChangeAccJob reads the outputs of both branches, so it waits on their combined handle.
        changeAccHandle = changeAccJob.Schedule(JobHandle.CombineDependencies(checkHandle, checkNeighborHandle));
    }

    private void LateUpdate()
    {
        if (!needsCompletion) return;
        needsCompletion = false;
        // Blocks until this agent's acceleration is written, before the next Update reschedules
        // jobs on the same native arrays.
        changeAccHandle.Complete();
    }

    void OnDestroy()
    {
        // If Start never ran, the arrays were never allocated, so there is nothing to complete or
        // dispose.
        if (!hitNeighbor.IsCreated) return;
        // Running jobs still reference these arrays, so they must finish before the arrays are
        // disposed.
        changeAccHandle.Complete();

        rayCommands.Dispose();
        rayHits.Dispose();
        closestHitPoint.Dispose();
        direction.Dispose();
        redirect.Dispose();
        closestNeighborPos.Dispose();
        hitNeighbor.Dispose();
        counter--;
    }

}

/// <summary>
/// Resets the flags and builds the five probe directions around the agent's velocity, falling back
/// to the transform's axes when the velocity is zero.
/// </summary>
struct SteeringSetupJob : IJob
{
    [WriteOnly]
    public NativeArray<Vector3> direction;
    [WriteOnly]
    public NativeArray<int> redirect;
    [WriteOnly]
    public NativeArray<int> hitNeighbor;
    public Vector3 tForward;
    public Vector3 tRight;
    public Vector3 tUp;

    public int compID;

    public void Execute()
    {
        // CheckNeighborJob only ever sets hitNeighbor to 1, so without this reset a neighbor found
        // in an earlier frame would keep steering the agent.
        redirect[0] = 0;
        hitNeighbor[0] = 0;
        
        var forward = JobMovement.MovementUtility.velData[compID];
        Vector3 left,up;
        if (forward.sqrMagnitude > 0)
        {
            forward.Normalize();
            
            left = Vector3.Cross(forward, Vector3.up);
            // The cross product is zero when the velocity is vertical; for example forward (0,1,0)
            // falls back to Cross with (0,0,1), giving (1,0,0).
            if (left.sqrMagnitude == 0)
            {
                left = Vector3.Cross(forward, Vector3.forward);
            }
            left.Normalize();
            
            // up is perpendicular to both forward and left, so the four diagonals sit 45 degrees
            // off forward in two perpendicular planes.
            up = Vector3.Cross(forward, left).normalized;
        }
        else
        {
            forward = tForward;
            left = tRight;
            up = tUp;
        }
        
        direction[0] = forward;
        // For forward (0,0,1), left is Cross((0,0,1),(0,1,0)) = (-1,0,0), so this entry becomes
        // about (-0.707, 0, 0.707).
        direction[1] = (forward + left).normalized;
        direction[2] = (forward + up).normalized;
        direction[3] = (forward - left).normalized;
        direction[4] = (forward - up).normalized;
        
    }
}

struct CreateRayCastJob : IJobParallelFor
{
	// Create one raycast command per direction
    [WriteOnly]
    public NativeArray<RaycastCommand> commands;
    [ReadOnly]
    public NativeArray<Vector3> dir;
    public Vector3 pos;
    public LayerMask mask;
    public float checkArea;
	
    public void Execute(int i)
    {
        // Each ray starts at the position captured when the job was built and is checkArea long.
        commands[i] = new RaycastCommand(pos, dir[i],
            checkArea, mask);
    }
}

struct CheckRayCastJob : IJob
{
    /*
 * Checks raycast results and marks the agent for redirection at the closest hit.
 */
    [ReadOnly]
    public NativeArray<RaycastHit> hits;
    [WriteOnly]
    public NativeArray<Vector3> closestHitPoint;
    [WriteOnly]
    public NativeArray<int> redirect;
    public Vector3 pos;

    public void Execute()
    {
        var hitCheck = false;
        var minPoint = Vector3.zero;

        // Hits 20 units away or farther are never chosen, even if checkArea is larger.
        var minDist = 20f;

        for (var i = 0; i < 5; i++)
        {
            // A zero normal marks a command that hit nothing.
            if (hits[i].normal == Vector3.zero)continue;
            
            var dist = Vector3.Distance(pos, hits[i].point);

            // Ignore if initial collider.
            if (dist >= minDist || dist <= 0f) continue;
            minDist = dist;

            minPoint = hits[i].point;
            hitCheck = true;
        }

        // redirect is written on every run, but closestHitPoint only when a hit was found.
        redirect[0] = hitCheck ? 1 : 0;

        if (hitCheck)
        {
            closestHitPoint[0] = minPoint;
        }
    }
}

struct CheckNeighborJob : IJob
{
    /*
 * Finds the closest neighbor within the threshold and marks whether one was hit.
 */
    [ReadOnly]
    public FlexibleNativeTypes.NativeList<FlexibleNativeTypes.NativeBitArray> neighborMask;
    [ReadOnly]
    public FlexibleNativeTypes.NativeList<Vector3> posArr;
    [WriteOnly]
    public NativeArray<Vector3> closestNeighborPos;
    [WriteOnly]
    public NativeArray<int> hitNeighbor;
    public int id;
    public float threshold;

    public void Execute()
    {
        // Distances are compared squared to avoid square roots; threshold 3 gives a limit of 9.
        var minSqrDist = threshold * threshold;
        var startPos = posArr[id];

        // The loop bound comes from this agent's mask, and i also indexes posArr, so posArr must
        // have at least as many entries as the mask.
        for (var i = 0; i < neighborMask[id].Length; i++)
        {
            if (!neighborMask[id][i] || i == id) continue;

            var dist = (posArr[i] - startPos).sqrMagnitude;
            // Strict comparison, so a neighbor exactly at the threshold distance is ignored.
            if (dist >= minSqrDist) continue;

            closestNeighborPos[0] = posArr[i];
            minSqrDist = dist;

            hitNeighbor[0] = 1;
            // A distance of zero cannot be beaten, so the search stops there.
            if (dist == 0) break;
        }
    }
}

struct ChangeAccJob : IJob
{
    [ReadOnly]
    public NativeArray<Vector3> closestHitPoint;
    [ReadOnly]
    public NativeArray<Vector3> directions;
    public FlexibleNativeTypes.NativeList<Vector3> acc;
    public NativeArray<int> redirect;
    public NativeArray<Vector3> closestNeighborPos;
    public NativeArray<int> hitNeighbor;
    public Vector3 pos;
    public float checkArea;
    
    public int id;
    

    public void Execute()
    {
        // Only the straight-ahead probe is used to compute the avoidance direction.
        Vector3 dir = directions[0];

        if (redirect[0] == 1)
        {

            var originalAcc = acc[id];


            // Projects the hit point onto the forward line through pos: pos + dot(hit - pos, dir)
            // * dir.
            var projectedDirVector = Vector3.Dot(closestHitPoint[0] - pos, dir) * dir + pos;

            // Points from the hit toward the forward line. For pos (0,0,0), dir (0,0,1) and hit
            // (1,0,2), the projection is (0,0,2), giving (-1,0,0). The offset is √5 ≈ 2.24, so
            // with checkArea 3 the push is 0.76 along -x.
            var newDirVector = projectedDirVector - closestHitPoint[0];
            if(newDirVector.sqrMagnitude == 0) // Colliding with object perpendicularly
            {
                // When the hit lies on the forward line, the sideways vector is zero, so the push
                // points from the projected point back toward the agent instead.
                newDirVector = pos - projectedDirVector;
            }

            var offsetDistance = (closestHitPoint[0] - pos).magnitude;

            var maxRedirectMag = originalAcc.magnitude;
            originalAcc += newDirVector.normalized * (checkArea - offsetDistance);
            // Clamping to the original magnitude lets the push turn the acceleration but never
            // lengthen it; a zero acceleration stays zero.
            acc[id] = Vector3.ClampMagnitude(originalAcc, maxRedirectMag);
        }

        // This runs after the obstacle adjustment, so it builds on the acceleration already
        // changed above.
        if (hitNeighbor[0] == 1)
        {
            var originalAcc = acc[id];

            Vector3 newDirVector;
            System.Random random = new System.Random();
            if (closestNeighborPos[0] == pos)
            {
                // Components are integers in [-10, 9]; if all three come out 0, normalized yields
                // a zero vector and no push is applied.
                newDirVector = new Vector3(random.Next(-10, 10), random.Next(-10, 10), random.Next(-10, 10));
            }
            else
            { 
                newDirVector = pos - closestNeighborPos[0];
            }
            var offsetDistance = (closestNeighborPos[0] - pos).magnitude;

            var maxRedirectMag = originalAcc.magnitude;
            originalAcc += newDirVector.normalized * (checkArea - offsetDistance);
            acc[id] = Vector3.ClampMagnitude(originalAcc, maxRedirectMag);
        }
    }
}
