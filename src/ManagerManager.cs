/*
 * Drives every enabled IBaseManager found at Start, in ascending Priority order. Update calls
 * SyncedWorkPre then FirstCycle across all managers, and LateUpdate calls SecondCycle then
 * SyncedWorkPost. Disable and Destroy are forwarded to each manager. It also forces one garbage
 * collection GCDelay seconds after Start.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;

//This managers all the managers that register to it
public class ManagerManager : MonoBehaviour
{
    private IBaseManager[] managers;
    private WaitForEndOfFrame eof;
    public float GCDelay;

    private void Start()
    {
        // Managers are gathered only once here, so ones enabled or created later are not driven.
        managers = FindObjectsOfType<MonoBehaviour>().OfType<IBaseManager>().Where(x => ((MonoBehaviour)x).enabled == true).ToArray();
        eof = new WaitForEndOfFrame();
        // Ascending sort: priorities 2, 0, 1 run in the order 0, 1, 2.
        Array.Sort(managers, (x, y) => x.Priority.CompareTo(y.Priority));
        StartCoroutine(GCDelayedClear());
    }

    IEnumerator GCDelayedClear()
    {
        yield return new WaitForSeconds(GCDelay);
        System.GC.Collect();
    }

    // Execute logic
    private void Update()
    {
        int count = managers.Length;

        //First cycle
        for (int i = 0; i < count; i++)
        {
            // The finally block is empty, so an exception still leaves the loop and skips the
            // managers after it.
            try
            {
                managers[i].SyncedWorkPre();
            }
            finally
            {
            }
        }
        for (int i = 0; i < count; i++)
        {
            try
            {
                managers[i].FirstCycle();
            }
            finally
            {
            }
        }
    }

    private void LateUpdate()
    {
        //Second Cycle
        foreach (var manager in managers)
        {
            try
            {
                manager.SecondCycle();
            }
            finally
            {
            }
        }
        foreach (var manager in managers)
        {
            try
            {
                manager.SyncedWorkPost();
            }
            finally
            {
            }
        }
    }

    private void OnDisable()
    {
        foreach (var manager in managers)
        {
            manager.Disable();
        }
    }

    private void OnDestroy()
    {
        foreach (var manager in managers)
        {
            manager.Destroy();
        }
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void OnApplicationQuit()
    {
        // Disabling this component triggers OnDisable, which calls Disable on each manager.
        enabled = false;
    }
}
