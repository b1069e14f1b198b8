using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node is a part of a puzzle level, which keeps track of incoming and outgoing nodes.
/// </summary>
public class EarPuzzleNode : EarPuzzleComponent
{
	/// <summary>
	/// The outgoing connections.
	/// </summary>
	public List<EarPuzzleConnection> OutgoingConnections = new List<EarPuzzleConnection>();

	/// <summary>
	/// Gets or sets the node's data.
	/// </summary>
	/// <value>The node's data.</value>
	public EarPuzzleLevel.PuzzleNode NodeData { get; set; }

	/// <summary>
	/// Gets a value indicating whether there are more outgoing connections than 0.
	/// </summary>
	/// <value><c>true</c> if this instance has outgoing connections; otherwise, <c>false</c>.</value>
	public bool HasOutgoingConnections
	{
		get
		{
			// True once OutgoingConnections holds any entry. The list starts empty and nothing in
			// this class adds to it.
			return OutgoingConnections.Count > 0;
		}
	}

	/// <summary>
	/// Activates the Node
	/// </summary>
	public override void Activate()
	{

	}

	/// <summary>
	/// Resets the Node
	/// </summary>
	public override void Reset()
	{

	}

	/// <summary>
	/// Prepares the Node
	/// </summary>
	public override void Prepare()
	{
	}
}
