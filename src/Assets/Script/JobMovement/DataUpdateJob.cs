/*
 * Integrates motion for every mover by index. DataUpdateJob updates velocity, acceleration and
 * position, and computes a target rotation. PositionUpdateJob then writes the position to each
 * transform and turns its rotation a tenth of the way toward that target.
 */
using FlexibleNativeTypes;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

namespace JobMovement
{
    struct DataUpdateJob : IJobParallelFor
    {
        public NativeList<Vector3> velData, accData, posData;
        public NativeList<Quaternion> rotData;


        public float deltaTime, maxSpeed, accSpeed;
        //Makes the first parameter be found using the jobs index
        public void Execute(int i)
        {
            Vector3 vel = velData[i], acc = accData[i], pos = posData[i];
            // With no acceleration the mover coasts and keeps 80% of its velocity per run, so a
            // speed of 10 becomes 8, then 6.4.
            if (acc == Vector3.zero)
            {
                vel *= .8f;
                pos += vel * deltaTime;
            }
            else
            {
                // Drag grows with speed squared. At speed 10 it is 0.5 * 100 * 0.06 = 3, so the
                // speed drops to 7 before acceleration is added. A zero velocity normalizes to
                // zero and gets no drag.
                float drag = .5f * Vector3.Dot(vel, vel) * MovementManager.DRAG_COEF;
                var dragForce = -vel.normalized * drag;
                vel += dragForce;

                acc = Vector3.ClampMagnitude(acc, accSpeed);
                vel += acc;
                vel = Vector3.ClampMagnitude(vel, maxSpeed);
                pos += vel * deltaTime;


                // The acceleration is consumed here, so whatever writes accData has to set it
                // again before each run, or the next run takes the coasting branch.
                acc = Vector3.zero;
            }

            velData[i] = vel;
            accData[i] = acc;
            posData[i] = pos;
            
            
            // Setting y to -0.25 tilts the view downward. The squared length is the horizontal
            // part squared plus 0.0625. A stopped mover gives 0.0625, and a mostly vertical one
            // also stays under 0.75, so both fall back to Vector3.forward.
            var lookDirection = vel.normalized;
            lookDirection.y = -.25f;
            if (lookDirection.sqrMagnitude < .75f)
                lookDirection = Vector3.forward;


            rotData[i] = Quaternion.LookRotation(lookDirection);
        }
    }

    struct PositionUpdateJob : IJobParallelForTransform
    {
        public NativeList<Vector3> posData;
        public NativeList<Quaternion> rotData;

        public void Execute(int i, TransformAccess transform)
        {
            var rot = transform.rotation;
            // Each run turns the transform 10% of the remaining angle toward the target, which
            // smooths turns over several frames.
            transform.rotation = Quaternion.Slerp(rot, rotData[i], .1f);
            transform.position = posData[i];
        }
    }
}
