/// <summary>
/// Four camera rotation modes: first-person, free rotation, mouse-only and roll.
/// </summary>
public enum CamRotType
{
    FirstPerson,
    FreeRot,
    MouseOnly,
    Roll
}
