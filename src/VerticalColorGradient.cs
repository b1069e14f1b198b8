/*
 * Recolors every vertex of a UI graphic's mesh as a vertical gradient. ModifyMesh reads the vertex
 * stream to find the mesh's vertical extent, then replaces each vertex color according to its
 * height.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple vertical color gradient for UI components.
/// </summary>
[RequireComponent(typeof(Graphic))]
public class VerticalColorGradient : BaseMeshEffect
{
    public Color32 TopColor = Color.white;
    public Color32 BottomColor = Color.black;

    UIVertex vertex;

    private List<UIVertex> vertices = new List<UIVertex>();

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive() || vh.currentVertCount == 0)
        {
            return;
        }
        this.vertices.Clear();
        vh.GetUIVertexStream(this.vertices);

        float minY = this.vertices[0].position.y;
        float maxY = this.vertices[0].position.y;
        for (int i = 1; i < this.vertices.Count; i++)
        {
            float y = this.vertices[i].position.y;
            if (y > maxY)
            {
                maxY = y;
            }
            else if (y < minY)
            {
                minY = y;
            }
        }

        float height = maxY - minY;

        for (int i = 0; i < vh.currentVertCount; ++i)
        {
            vh.PopulateUIVertex(ref this.vertex, i);
            // t is 0 at the top vertex and 1 at the bottom, so color runs from TopColor to
            // BottomColor and replaces the graphic's own vertex color; e.g. with height 100, a
            // vertex 25 below the top gets a quarter of the way to BottomColor.
            this.vertex.color = Color32.Lerp(this.TopColor, this.BottomColor, (maxY - this.vertex.position.y) / height);
            vh.SetUIVertex(this.vertex, i);
        }
    }
}
