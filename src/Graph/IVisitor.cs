namespace Graph
{
    /// <summary>Walks a graph: Visit is called on each node reached; false stops the walk below that node.</summary>
    public interface IVisitor<T>
    {
        bool Visit(T node);
    }
}
