using FlexibleNativeTypes;
using UnityEngine;
using UnityEngine.Events;



//Callback interface for when working on finding points on immediate ground
public interface IFindPathWrapper
{
    /// <summary>
    /// Both callbacks receive the FindTargetTask itself.
    /// </summary>
    void FindComplete(FindTargetTask t);
    void FindCancel(FindTargetTask t);
}
