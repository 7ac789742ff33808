/*
 * Plain job-data struct pairing a target position with a one-byte moving value.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

namespace JobMovement
{
    //job data structure
    public struct TargetData
    {
        public Vector3 target;
        public byte moving;
    }
}
