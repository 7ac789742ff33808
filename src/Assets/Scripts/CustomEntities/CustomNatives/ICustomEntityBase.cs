using UnityEngine.Events;
using UnityEngine;
using Unity.Jobs;

// interface to be inplemented in the customentity components
public interface ICustomEntityBase
{
    /// <summary>
    /// Integer identifier that every custom entity component must expose.
    /// </summary>
    int CompID { get; }
}
