/// <summary>A node that knows its depth (row) in a layered tree.</summary>
public interface IDepthNode
{
    int GetDepth();
}
