/*
 * Fades a UI graphic's vertex alpha from left to right. ModifyMesh scans the vertex stream for the
 * smallest and largest x, then rewrites each vertex's alpha by position, from LeftAlpha at the
 * leftmost edge to RightAlpha at the rightmost, keeping its RGB.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AlphaGradient : BaseMeshEffect {
	[Range(0f, 255f)]
	public int RightAlpha = 0;
	[Range(0f, 255f)]
	public int LeftAlpha = 255;

	private List<UIVertex> vertices = new List<UIVertex>();
	private UIVertex vertex;

	public AlphaGradient() : base() {}

	public override void ModifyMesh(VertexHelper vertexHelper) {
		if (!IsActive() || vertexHelper.currentVertCount == 0) return;

		vertices.Clear();
		vertexHelper.GetUIVertexStream(vertices);

		float minPositionX = vertices[0].position.x,
		      maxPositionX = vertices[0].position.x;
		for (int i = 1; i < vertices.Count; i++) {
			float positionX = vertices[i].position.x;
			if (positionX > maxPositionX) {
				maxPositionX = positionX;
			} else if (positionX < minPositionX) {
				minPositionX = positionX;
			}
		}

		float width = maxPositionX - minPositionX;
		for (int i = 0; i < vertexHelper.currentVertCount; i++) {
			vertexHelper.PopulateUIVertex(ref vertex, i);

			// t runs from 0 at the right edge to 1 at the left; with x spanning 0..100, a vertex
			// at 25 gives t=0.75 and alpha Lerp(0,255,0.75)=191.25, truncated to 191.
			byte alpha = (byte)Mathf.Lerp(RightAlpha, LeftAlpha, (maxPositionX - vertex.position.x) / width);
			vertex.color = new Color32(vertex.color.r, vertex.color.g, vertex.color.b, alpha);
			vertexHelper.SetUIVertex(vertex, i);
		}
	}
}
