/*
 * Places puzzle nodes into the cell at their X column and Y row, then shifts the whole grid
 * vertically according to the rows in use. Height reports how many rows the last added nodes span,
 * from the lowest to the highest Y.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EarPuzzleLevelGrid : MonoBehaviour
{
    public EarPuzzleLevelColumn[] Columns;

    public int Height
    {
        get
        {
            return maxY - minY + 1;
        }
    }

    private int minY, maxY;

    /// <summary>
    /// nodes must not be empty, since Min and Max throw on an empty sequence.
    /// </summary>
    public void AddNodes(List<EarPuzzleNode> nodes)
    {
        foreach (EarPuzzleNode node in nodes)
        {
            if (!CheckBounds(node.NodeData.X, node.NodeData.Y))
            {
                Debug.LogWarning("Node " + node.NodeData.Id + " is out of bounds");
                return;
            }
            RectTransform rectTransform = node.GetComponent<RectTransform>();
            rectTransform.SetParent(Columns[node.NodeData.X].Cells[node.NodeData.Y].transform);
            rectTransform.localScale = Vector3.one;
            rectTransform.localPosition = Vector3.zero;
        }
        
        minY = nodes.Min(n => n.NodeData.Y);
        maxY = nodes.Max(n => n.NodeData.Y);
        UpdateOffset();
    }

    private void UpdateOffset()
    {
        RectTransform rect = GetComponent<RectTransform>();
        float cellHeight = rect.rect.height / Columns[0].Cells.Length;
        // Example: rows 0 to 1 give 1.5 - 0.5 = 1, so both edges move up by one cell height; rows
        // 0 to 3 give no shift.
        float centerOffset = 1.5f - (maxY + minY) / 2f;
        float offset = centerOffset * cellHeight;
        rect.offsetMax = new Vector2(0, -50 + offset);
        rect.offsetMin = new Vector2(0, offset);
    }

    private bool CheckBounds(int x, int y)
    {
        // The first column's cell count is used for every column, so all columns are expected to
        // have the same number of cells.
        return (y >= 0 && y < Columns[0].Cells.Length) && (x >= 0 && x < Columns.Length);
    }
}
