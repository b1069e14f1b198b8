using System.Collections.Generic;

namespace Graph
{
    /// <summary>
    /// A node of a tree laid out by depth (the syllabus's mission tree): its row in the layout and the
    /// nodes below it (with placeholders where the layout needs them).
    /// </summary>
    public interface TreeNode<T>
    {
        int GetDepth();

        List<T> GetChildren(bool withPlaceholders);
    }
}
