/// <summary>
/// Copies an instance's state into an existing T instead of allocating one.
/// </summary>
public interface IAllocationFreeCloneable<T> where T : class 
{
    void CloneTo(T t);
}
