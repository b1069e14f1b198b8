using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;

/// <summary>
/// Type specific UI layout group of tree structure nodes which uses breadth first tree search 
/// algorithm to generate views. At the very end calls virtual method <c>CreateView</c>.
/// e.g: <c>MissionLayoutGroup</c> uses this class to visualize <c>Mission</c> tree structure.
/// </summary>
public abstract class TreeLayoutGroup<T> : MonoBehaviour where T : TreeNode<T> 
{
    public VerticalLayoutGroup LayoutRoot;
    public HorizontalLayoutGroup HorizontalLayoutPrefab;
    public VerticalLayoutGroup VerticalLayoutPrefab;

    abstract protected GameObject CreateView(T node, VerticalLayoutGroup parent);
    abstract protected void Connect(GameObject o, GameObject parent);

    public Dictionary<int, HorizontalLayoutGroup> DepthGoups { get; private set; }

    void Awake()
    {
        // Created in Awake, so Populate and Clean need Awake to have run first.
        DepthGoups = new Dictionary<int, HorizontalLayoutGroup>();
    }

    /// <summary>
    /// Rebuilds the rows from root, which must not be null. Entries come off the back of the queue.
    /// Same-depth children go to the back and are placed next in their parent's column. Deeper
    /// children go to the front and are placed after the current chain.
    /// </summary>
    public void Populate(T root)
    {
        // Clearing first keeps DepthGoups.Add from throwing on a depth that was already added.
        // Unity's Destroy takes effect at frame end, so old rows stay present this frame.
        Clean();
        LinkedList<MyLinkedList> MyQueue = new LinkedList<MyLinkedList>();
        MyQueue.AddFirst(new MyLinkedList(root, null));

        while (MyQueue.Count > 0) {
            MyLinkedList current = MyQueue.Last.Value;
            MyQueue.RemoveLast();
            int depth = current.Node.GetDepth();

            if (current.Parent == null) {
                HorizontalLayoutGroup nHorizontalGroup = InstantiateExtensions.InstantiateAndPrepare(LayoutRoot, HorizontalLayoutPrefab);
                DepthGoups.Add(depth, nHorizontalGroup);
                current.Layout = InstantiateExtensions.InstantiateAndPrepare(nHorizontalGroup, VerticalLayoutPrefab);
            } else if (depth != current.Parent.Node.GetDepth()) {   // if it is a new depth
                HorizontalLayoutGroup nextHorizontalGroup;

                if (!DepthGoups.TryGetValue(depth, out nextHorizontalGroup)) {
                    // if layout doesn't exist yet
                    nextHorizontalGroup = InstantiateExtensions.InstantiateAndPrepare(
                        current.Parent.Layout.transform.parent.parent, HorizontalLayoutPrefab);
                    DepthGoups.Add(depth, nextHorizontalGroup);
                }

                // add new vertical layout group as child to horizontal layout group of the next depth
                current.Layout = InstantiateExtensions.InstantiateAndPrepare(nextHorizontalGroup, VerticalLayoutPrefab);
            } else {
                // Same depth as the parent, so the view stacks in the parent's column.
                current.Layout = current.Parent.Layout;
            }

            current.GameObject = CreateView(current.Node, current.Layout);

            if (current.Parent != null) {
                // The parent was placed before this entry was queued, so its GameObject is already
                // set.
                Connect(current.GameObject, current.Parent.GameObject);
            }

            List<T> children = current.Node.GetChildren(true);

            for (int i = 0; i < children.Count; ++i) {
                T child = children[i];

                if (child.GetDepth() == depth) {
                    MyQueue.AddLast(new MyLinkedList(child, current));
                } else {
                    MyQueue.AddFirst(new MyLinkedList(child, current));
                }
            }
        }
    }

    /// <summary>
    /// Resets layout group by removing all child layout groups and their child views.
    /// </summary>
    protected virtual void Clean()
    {
        foreach (HorizontalLayoutGroup layoutGroup in DepthGoups.Values) {
            Destroy(layoutGroup.gameObject);
        }

        DepthGoups.Clear();
    }

    /// <summary>
    /// Intermediary class used to separate node, child layout group 
    /// and the node's placement in syllabus hierarchy.
    /// </summary>
    private class MyLinkedList
    {
        public MyLinkedList(T node, MyLinkedList parent)
        {
            Node = node;
            Parent = parent;
        }

        public T Node { get; private set; }
        public MyLinkedList Parent { get; private set; }
        public VerticalLayoutGroup Layout { get; set; }
        public GameObject GameObject { get; set; }
    };
}
