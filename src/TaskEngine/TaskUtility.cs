/*
 * Static scheduler that pairs agents with tasks. Tasks wait in a SortedSet. ActivateQueuedTasks,
 * called from TaskManager's SyncedWorkPre, first processes finished tasks, then hands queued tasks
 * to idle agents, then turns each pending vehicle position into a MoveToLocationTask that replaces
 * the named agent's current work. Completion callbacks only enqueue into midCallActions, so
 * activeTasks is not changed while TaskManager iterates it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using VehicleAPI.Data;
using Unity.Jobs;
using UnityEngine;

public static class TaskUtility
{
    public static ConcurrentQueue<VehiclePositionXYZ> vehiclePosQueue;

    static TaskComponent[] Agents;
    public static HashSet<BaseTask> activeTasks { get; private set; }

    static Queue<TaskWrapper> midCallActions;
    static Queue<int> idleAgents;
    static HashSet<int> activeAgents;
    static SortedSet<BaseTask> taskQueue;

    private static bool disposed = false;

    private struct TaskWrapper
    {
        public int id;
        public BaseTask task;

        public TaskWrapper(int _id, BaseTask _task)
        {
            id = _id;
            task = _task;
        }
    }

    private class TaskComparer : IComparer<BaseTask>
    {
        public TaskComparer()
        {
            return;
        }
        /// <summary>
        /// Negating the comparison sorts higher priority first: 80 against 50 gives -1. Equal
        /// priorities with different hash codes return 1, because a SortedSet keeps only one of two
        /// elements that compare as 0.
        /// </summary>
        public int Compare(BaseTask x, BaseTask y)
        {
            int priority = -x.Priority.CompareTo(y.Priority);
            if (priority == 0 && x.GetHashCode() != y.GetHashCode())
                priority = 1;

            return priority;
        }
    }

    public static void Init()
    {
        vehiclePosQueue = new ConcurrentQueue<VehiclePositionXYZ>();
        activeTasks     = new HashSet<BaseTask>();
        activeAgents    = new HashSet<int>();

        taskQueue = new SortedSet<BaseTask>(new TaskComparer());
        midCallActions = new Queue<TaskWrapper>();
        disposed = false;
    }
    public static void InitAgents(TaskComponent[] _Agents)
    {
        Agents = _Agents;
        idleAgents = new Queue<int>();

        foreach (var comp in Agents)
        {
            idleAgents.Enqueue(comp.TaskComponentID);

        }
    }
    public static TaskComponent GetAgent(int index)
    {
        return Agents[index];
    }

    public static void EnqueueTask(BaseTask task)
    {
        taskQueue.Add(task);
    }
    public static bool IsAgentActive(int id)
    {
        return activeAgents.Contains(id);
    }
    
    /// <summary>
    /// The index serves both as the position in Agents and as the agent id. A busy agent is removed
    /// from its render group and its task is cancelled before the new one is assigned.
    /// </summary>
    public static void ActivateAgent(int index, BaseTask task)
    {
        var taskComponent = Agents[index];
        if (IsAgentActive(index))
        {
            AgentToRenderers.Instance.RemoveAgentFromTaskGroup(taskComponent.CurrentTask.Name, index);
            taskComponent.CancelCurrentTask();
        }

        taskComponent.AssignTask(task);
        // Rebuilds the idle queue without this agent, keeping the others in order.
        idleAgents = new Queue<int>(idleAgents.Where(id => id != index));


        activeAgents.Add(index);

        // Success and failure both record the agent and task for MidCallCleanup rather than acting
        // at once.
        Action<BaseTask> MidCallWrapper = (b) =>
        {
            midCallActions.Enqueue(new TaskWrapper(index, b));
        };

        task.Activate(taskComponent.gameObject, MidCallWrapper, MidCallWrapper);
        AgentToRenderers.Instance.AddAgentToTaskGroup(task.Name, index);
    }
    static void MidCallCleanup()
    {
        while (midCallActions.Count > 0)
        {
            var v = midCallActions.Dequeue();
            // Frees the agent only if it is still on this task, so a replaced task that finishes
            // late does not idle an agent now busy with its successor.
            if (Agents[v.id].CurrentTask == v.task)
            {
                activeAgents.Remove(v.id);
                idleAgents.Enqueue(v.id);
                AgentToRenderers.Instance.RemoveAgentFromTaskGroup(v.task.Name, v.id);
            }
            activeTasks.Remove(v.task);

            // Finished ExploreTasks are requeued as new ones, so every agent returns to exploring
            // when idle.
            if (!(v.task is ExploreTask)) continue;

            taskQueue.Add(new ExploreTask(80, v.task.AttachedGO));
        }

        return;
    }
    public static void ActivateQueuedTasks()
    {
        MidCallCleanup();

        while (idleAgents.Count > 0 && taskQueue.Count > 0)
        {
            var agentid = idleAgents.Dequeue();
            var task = taskQueue.Max;
            taskQueue.Remove(taskQueue.Max); 

            activeTasks.Add(task);
            ActivateAgent(agentid, task);
        }

        // Each dequeued position becomes a priority 80 move task that goes straight to its agent,
        // bypassing taskQueue; an id outside Agents, such as 4 with four agents, is dropped.
        while(vehiclePosQueue.Count > 0)
        {
            if (vehiclePosQueue.TryDequeue(out VehiclePositionXYZ dequeueCoord))
            {
                int id          = dequeueCoord.Id;
                if (Agents == null || id < 0 || id >= Agents.Length)
                    continue;

                Vector3 dq      = new Vector3(dequeueCoord.X, dequeueCoord.Y, dequeueCoord.Z);
                var task        = new MoveToLocationTask(80, dq, Agents[id].gameObject);

                activeTasks.Add(task);
                ActivateAgent(id, task);
            }
        }
    }
    public static void Dispose()
    {
        if (disposed) return;

        disposed = true;

        foreach (var task in taskQueue)
        {
            task.Dispose();
        }



        foreach (var task in activeTasks)
        {
            task.Dispose();
        }

    }

	
}
