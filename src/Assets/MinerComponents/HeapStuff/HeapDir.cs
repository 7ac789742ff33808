/*
 * Two-value enum, Max or Min, choosing a heap's ordering direction.
 */
namespace HeapStuff
{
    public enum HeapDir
    {
        Max,
        Min
    }
}
