/*
 * Task contract: completion state, a Complete call, and a coroutine run per agent id.
 */
using System.Collections;
using System.Collections.Generic;

namespace Autonomy
{
    public interface IAutoTask
    {
        bool IsComplete { get; }

        void Complete();
        IEnumerator RunTask(int AgentID);
    }
}
