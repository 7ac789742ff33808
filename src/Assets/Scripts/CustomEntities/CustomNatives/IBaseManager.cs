using UnityEngine;


//base function for job managers
public interface IBaseManager
{
    /// <summary>
    /// Manager contract that mirrors ITask's priority, cycle and synced-work members.
    /// </summary>
    float Priority { get; }
    void SyncedWorkPre();
    void SyncedWorkPost();
    void FirstCycle();
    void SecondCycle();
    void Disable();
    void Destroy();
}
