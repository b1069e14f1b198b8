using UnityEngine;

/// <summary>
/// A grid where nodes can be placed at certain ear puzzle levels.
/// </summary>
public class EarPuzzleLevelGrid : MonoBehaviour
{
	/// <summary>
	/// The columns of the grid.
	/// </summary>
	public EarPuzzleLevelColumn[] Columns;

	/// <summary>
	/// Add a node to the grid.
	/// </summary>
	/// <param name="node">The node to add.</param>
	public void AddNode(EarPuzzleNode node)
	{
		// A node outside the grid is logged and left where it is, without being parented.
		if (!CheckBounds(node.NodeData.X, node.NodeData.Y))
		{
			Debug.LogWarning("Node " + node.NodeData.Id + " is out of bounds");
			return;
		}

		RectTransform puzzleNode = node.GetComponent<RectTransform>();
		puzzleNode.SetParent(Columns[node.NodeData.X].Cells[node.NodeData.Y].transform);
		// Reset after reparenting so the node sits centred in its cell at unit scale.
		puzzleNode.localScale = Vector3.one;
		puzzleNode.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Check whether the position is correct and doesn't break the grid bounds.
	/// </summary>
	/// <param name="x">The x.</param>
	/// <param name="y">The y.</param>
	/// <returns><c>true</c> Position is in bounds, otherwise <c>false</c></returns>
	private bool CheckBounds(int x, int y)
	{
		// The row count comes from the first column, so all columns are taken to have that many
		// cells and Columns must not be empty.
		return y >= 0 && y < Columns[0].Cells.Length && x >= 0 && x < Columns.Length;
	}
}
