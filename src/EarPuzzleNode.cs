/*
 * A puzzle node holds its data, including the grid X and Y that EarPuzzleLevelGrid uses to place
 * it, together with its outgoing connections. Its Activate, Reset and Prepare overrides do
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class EarPuzzleNode : EarPuzzleComponent
{
    public EarPuzzleNodeData NodeData { get; set; }
    public List<EarPuzzleConnection> OutgoingConnections = new List<EarPuzzleConnection>();
    public bool HasOutgoingConnections
    {
        get { return OutgoingConnections.Count > 0; }
    }

    public override void Activate()
    {
    }

    public override void Reset()
    {
    }

    public override void Prepare()
    {
    }
}
