/// <summary>
/// Three camera movement modes: Transform, Orthogonal, MouseOnly.
/// </summary>
public enum CamMoveType
{
    Transform,
    Orthogonal,
    MouseOnly
}
