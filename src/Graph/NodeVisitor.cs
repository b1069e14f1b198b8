/*
 * A base class for graph traversals that runs the subclass's Visiting step at most once per node,
 * keeping every node seen in a list.
 */
using System.Collections.Generic;

namespace Graph
{
    public abstract class NodeVisitor<T>
    {
        List<T> _visitedNodes = new List<T>();

        public bool Visit(T node)
        {
            // Visited records the node before Visiting runs, so a node stays marked even when
            // Visiting returns false.
            return !Visited(node) && Visiting(node);
        }

        bool Visited(T node)
        {
            if (_visitedNodes.Contains(node))
            {
                return true;
            }
            _visitedNodes.Add(node);
            return false;
        }

        protected abstract bool Visiting(T node);
    }
}
