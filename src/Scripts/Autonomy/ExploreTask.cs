/*
 * Coroutine task that marks itself incomplete, waits one frame, then marks itself complete.
 * Complete sets the flag early.
 */
using System.Collections;
using UnityEngine;

namespace Autonomy
{
    public class ExploreTask : IAutoTask
    { 
        public bool IsComplete { get; private set; }

        private TaskPather jps;

        public void Complete()
        {
            IsComplete = true;
        }

        public IEnumerator RunTask(int AgentID)
        {
            IsComplete = false;
            
            yield return null;

            IsComplete = true;
            yield break;
        }
    }
}
