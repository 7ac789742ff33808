/*
 * Two-value enum for node graph mouse interaction: Parent or Child.
 */
namespace NodeGraph
{
    public enum MouseInteractionType
    {
        Parent,
        Child
    }
}
