using FlexibleNativeTypes;
using UnityEngine;
using UnityEngine.Events;


//the callback class for the CreatePathTask
public interface ICreatePathWrapper
{
    /// <summary>
    /// This is a callback functoin that lets an object know that a path has been found
    /// </summary>
    void CreateComplete(NativeList<Vector3> t);

    /// <summary>
    /// This is realy only needed for when the destination is determined to be statically unreachable
    /// from the ground.
    /// </summary>
    void CreateCancel(CreatePathTask t);
}
