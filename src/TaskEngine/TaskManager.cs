/*
 * Drives all of TaskUtility's active tasks through each scheduler phase. Awake initialises
 * TaskUtility's static state, and Start registers every TaskComponent as an agent and queues an
 * ExploreTask of priority 80 for each.
 */
using System;
using Unity.Jobs;
using UnityEngine;

public class TaskManager : MonoBehaviour, IBaseManager
{
    [SerializeField]
    float priority = 0f;
    public float Priority => priority;

    bool destroyed = false;




    private void Awake()
    {
        TaskUtility.Init();
        return;
    }
    void Start()
    {
        TaskComponent[] comps = FindObjectsOfType<TaskComponent>();
        // TaskUtility indexes Agents by agent id, so after this sort a component's position equals
        // its id only when the ids run 0 to n-1.
        Array.Sort(comps, (x, y) =>
        {
            return x.TaskComponentID.CompareTo(y.TaskComponentID);
        });

        TaskUtility.InitAgents(comps);

        foreach (var comp in comps)
            TaskUtility.EnqueueTask(new ExploreTask(80, comp.gameObject));
    }
    public void Destroy()
    {
        if (destroyed) return;

        destroyed = true;
        return;
    }
    public void Disable() => Destroy();
    public void FirstCycle()
    {
        //update all tasks
        foreach (var item in TaskUtility.activeTasks)
        {
            item.FirstCycle();
        }
    }
    public void SecondCycle()
    {
        //update all tasks
        foreach (var item in TaskUtility.activeTasks)
        {
            item.SecondCycle();
        }
    }
    public void SyncedWorkPost()
    {
        foreach (var item in TaskUtility.activeTasks)
        {
            item.SyncedWorkPost();

        }
    }
    public void SyncedWorkPre()
    {
        // Runs first so that newly assigned tasks also get their SyncedWorkPre in this call.
        TaskUtility.ActivateQueuedTasks();


        foreach (var item in TaskUtility.activeTasks)
        {
            item.SyncedWorkPre();
        }

    }
}
