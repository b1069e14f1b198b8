/*
 * Rewrites the alpha of each vertex in place along a vertical ramp, with TopAlpha at the highest
 * vertex and BottomAlpha at the lowest, and measures the height from the mesh's triangle stream.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class VerticalAlphaGradient : BaseMeshEffect
{
	[Range(0, 255)]
	public int BottomAlpha = 0;

	[Range(0, 255)]
	public int TopAlpha = 255;

	// cache those vairables for better performance - GC cause lag
	private UIVertex vertex;
	private List<UIVertex> vertices = new List<UIVertex>();

	public override void ModifyMesh(VertexHelper vh)
	{
		if (!IsActive() || vh.currentVertCount == 0)
		{
			return;
		}

		vertices.Clear();

		vh.GetUIVertexStream(vertices);

		float lowerPoint = vertices[0].position.y;
		float higherPoint = vertices[0].position.y;
		for (int i = 1; i < vertices.Count; i++)
		{
			float currentVertex = vertices[i].position.y;

			if (currentVertex > higherPoint)
				higherPoint = currentVertex;
			else if (currentVertex < lowerPoint)
				lowerPoint = currentVertex;
		}

		float range = higherPoint - lowerPoint;

		byte alpha;

		for (int i = 0; i < vh.currentVertCount; i++)
		{
			vh.PopulateUIVertex(ref vertex, i);

			// The fraction is the distance below the top over the full height: with top 100 and
			// bottom 0, a vertex at y 25 gets 0.75, so its alpha lands three quarters of the way
			// to BottomAlpha.
			alpha = (byte)Mathf.Lerp(TopAlpha, BottomAlpha, (higherPoint - vertex.position.y) / range);

			vertex.color = new Color32(vertex.color.r, vertex.color.g, vertex.color.b, alpha);

			vh.SetUIVertex(vertex, i);
		}
	}
}
