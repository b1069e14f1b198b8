/// <summary>
/// A node type exposes its previous and next neighbours, each of that same type.
/// </summary>
public interface IIntrusiveLinkedListNode<T> where T : IIntrusiveLinkedListNode<T>
{
    T Previous { get; }
    T Next { get; }
}
