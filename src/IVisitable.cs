/// <summary>A graph node that lets a visitor walk it and the nodes it leads to.</summary>
public interface IVisitable<T>
{
    void Accept(Graph.IVisitor<T> visitor);
}
