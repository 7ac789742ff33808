/*
 * Holds the one task an agent is running, along with its cached agent id. Assigning a task cancels
 * any still-active one first, and a task counts as active while it is non-null and not complete.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

[RequireComponent(typeof(AgentIdComponent))]
public class TaskComponent : MonoBehaviour, ITaskComponent
{
    private int taskComponentId = -1;
    private JobHandle currentHandle;

    private BaseTask currentTask;
    public JobHandle CurrentHandle
    {
        get => currentHandle;
        private set
        {
            currentHandle = value;
        }
    }
    public bool IsActive => currentTask != null && currentTask.IsComplete == false;
    public BaseTask CurrentTask
    {
        get => currentTask;
        private set
        {
            currentTask = value;
        }
    }

    public int TaskComponentID
    {
        get
        {
            // -1 means not yet read; the id is fetched from the required AgentIdComponent on first
            // access and then cached.
            if (taskComponentId == -1)
                taskComponentId = GetComponent<AgentIdComponent>().compId;
            return taskComponentId;

        }
    }
    
    public void AssignTask(BaseTask task)
    {
        CancelCurrentTask();
        CurrentTask = task;
    }
    public void CancelCurrentTask()
    {
        if (IsActive == false) return;

        currentTask.Cancel();
        currentTask = null;
    }
    public void Destroy()
    {
        // Only an active task is disposed; a finished one is left alone.
        if (IsActive)
        {
            CurrentTask.Dispose();
        }
    }
    public void Disable() => Destroy();

}
