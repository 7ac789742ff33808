//callback interface for housing movetotargettasks
public interface IMoveToTargetWrapper
{
    /// <summary>
    /// Both callbacks receive the MoveToTargetTask that ended.
    /// </summary>
    void MoveComplete(MoveToTargetTask t);
    void MoveCancel(MoveToTargetTask t);
}
