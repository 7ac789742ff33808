namespace ConcurrentCollections
{
    public class ConcurrentSet<T>
    {
    }
}
