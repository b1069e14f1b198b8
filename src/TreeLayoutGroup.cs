/*
 * Lays out a tree of nodes as rows of columns. Each depth value gets one horizontal row under
 * LayoutRoot, and a node and its descendants at the same depth share one vertical column in that
 * row. Populate walks the tree from the root with a double-ended queue, asks the subclass for each
 * node's view through CreateView, and links each view to its parent's view through Connect.
 * Populate always calls Clean first, so repopulating replaces the whole layout.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class TreeLayoutGroup<T> : MonoBehaviour where T : Graph.TreeNode<T> {
	
	public VerticalLayoutGroup LayoutRoot;
	public HorizontalLayoutGroup HorizontalLayoutPrefab;
	public VerticalLayoutGroup VerticalLayoutPrefab;

	/// <summary>
	/// Made with the layout rather than in Awake: the page holding it may populate it from its own
	/// OnEnable, before this layout's Awake has run.
	/// </summary>
	public Dictionary<int, HorizontalLayoutGroup> DepthGoups { get; private set; } = new Dictionary<int, HorizontalLayoutGroup>();
	
#region prefab methods
	protected abstract GameObject CreateView (T node, VerticalLayoutGroup layout);
	protected abstract void Connect (GameObject source, GameObject target);
#endregion

#region population methods
	public void Populate(T root) {
		Clean();
		
		// The list works as a double-ended queue. Items are taken from the end; same-depth
		// children are pushed on the end so they are handled next, and children at another depth
		// go on the front to wait. For example, root A at depth 0 with children B at depth 0 and C
		// at depth 1 is handled as A, then B and B's same-depth chain, then C.
		LinkedList<NodeWrapper> queue = new LinkedList<NodeWrapper>();
		queue.AddFirst(new NodeWrapper(root, null));
		while(queue.Count > 0) {
			NodeWrapper wrapper = queue.Last.Value;
			queue.RemoveLast();
			
			int depth = wrapper.Node.GetDepth();
			
			if (wrapper.Parent == null) {
				// populate root layout
				HorizontalLayoutGroup rootLayout = InstantiateExtensions.InstantiateAndPrepare(LayoutRoot, HorizontalLayoutPrefab);
				// Add throws on an existing key, but Clean has just emptied the dictionary.
				DepthGoups.Add(depth, rootLayout);
				
				wrapper.Layout = InstantiateExtensions.InstantiateAndPrepare(rootLayout, VerticalLayoutPrefab);
			}
			else {
				// A node at its parent's depth joins the parent's column. A node at another depth
				// gets a new column in that depth's row, and the row is created on first use.
				if (depth != wrapper.Parent.Node.GetDepth()) {
					HorizontalLayoutGroup depthLayout;
					if (!DepthGoups.TryGetValue(depth, out depthLayout)) {
						// The parent's column sits in a row whose parent is the layout root, so
						// new rows become siblings of the existing ones.
						depthLayout = InstantiateExtensions.InstantiateAndPrepare(wrapper.Parent.Layout.transform.parent.parent, HorizontalLayoutPrefab);
						DepthGoups.Add(depth, depthLayout);
					}
					
					wrapper.Layout = InstantiateExtensions.InstantiateAndPrepare(depthLayout, VerticalLayoutPrefab);
				}
				else {
					wrapper.Layout = wrapper.Parent.Layout;
				}
			}
			
			wrapper.GameObject = CreateView(wrapper.Node, wrapper.Layout);
			
			if (wrapper.Parent != null) {
				// Views are connected child first, parent second. The parent's view always exists,
				// because a child is queued only after its parent has been processed.
				Connect(wrapper.GameObject, wrapper.Parent.GameObject);
			}
			
			var children = wrapper.Node.GetChildren(true);
			for (int i = 0; i < children.Count; ++i) {
				T child = children[i];
				
				if (child.GetDepth() == depth) {
					// enqueue to be processed next
					queue.AddLast(new NodeWrapper(child, wrapper));
				}
				else {
					queue.AddFirst(new NodeWrapper(child, wrapper));
				}
			}
		}
	}
	
	/// <summary>Unpulation method, called when doing a repopulate.</summary>
	protected virtual void Clean() {
		// Columns and views are children of the rows, so destroying the rows removes them too.
		foreach (var layoutGroup in DepthGoups.Values) {
			Destroy(layoutGroup.gameObject);
		}
		DepthGoups.Clear();
	}
#endregion
	
#region auxiliar classes
	/// <summary>
	/// Carries a node through the queue together with its parent's wrapper. Layout and GameObject
	/// are filled in when the node is processed and are read later by its children.
	/// </summary>
	private class NodeWrapper {
		public T Node { get; private set; }
		public NodeWrapper Parent { get; private set; }

		public VerticalLayoutGroup Layout { get; set; }
		public GameObject GameObject { get; set; }

		public NodeWrapper(T node, NodeWrapper parent) {
			Node = node;
			Parent = parent;
		}
	}
#endregion
}
