/*
 * Fades a UI graphic's vertex alpha along the diagonal from top-left to bottom-right. ModifyMesh
 * first finds the mesh's bounding box from its vertex stream, then for each vertex computes one
 * alpha from x and one from y and stores their average, keeping the vertex's RGB.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class DiagonalAlphaGradient : BaseMeshEffect {
	[Range(0f, 255f)]
	public int LeftTopAlpha = 255;
	[Range(0f, 255f)]
	public int RightBottomAlpha = 0;

	private List<UIVertex> vertices = new List<UIVertex>();
	private UIVertex vertex;

	public DiagonalAlphaGradient() : base() {}

	public override void ModifyMesh(VertexHelper vertexHelper) {
		if (!IsActive() || vertexHelper.currentVertCount == 0) return;

		vertices.Clear();
		vertexHelper.GetUIVertexStream(vertices);

		float minPositionX = vertices[0].position.x,
		      maxPositionX = vertices[0].position.x,
		      minPositionY = vertices[0].position.y,
		      maxPositionY = vertices[0].position.y;
		for (int i = 1; i < vertices.Count; i++) {
			float positionX = vertices[i].position.x;
			if (positionX > maxPositionX) {
				maxPositionX = positionX;
			} else if (positionX < minPositionX) {
				minPositionX = positionX;
			}
			float positionY = vertices[i].position.y;
			if (positionY > maxPositionY) {
				maxPositionY = positionY;
			} else if (positionY < minPositionY) {
				minPositionY = positionY;
			}
		}

		float width = maxPositionX - minPositionX,
			  height = maxPositionY - minPositionY;
		for (int i = 0; i < vertexHelper.currentVertCount; i++) {
			vertexHelper.PopulateUIVertex(ref vertex, i);
			// Horizontal gives LeftTopAlpha at minX and RightBottomAlpha at maxX; vertical gives
			// LeftTopAlpha at maxY and RightBottomAlpha at minY, since t is 0 at the top.
			float horizontalAlpha = Mathf.Lerp(RightBottomAlpha, LeftTopAlpha, (maxPositionX - vertex.position.x) / width),
				  verticalAlpha = Mathf.Lerp(LeftTopAlpha, RightBottomAlpha, (maxPositionY - vertex.position.y) / height);
			// With the defaults, the top-left corner averages 255 and 255 to 255, bottom-right 0
			// and 0 to 0, and top-right 0 and 255 to 127.5, cast down to 127.
			vertex.color = new Color32(vertex.color.r, vertex.color.g, vertex.color.b, (byte)((horizontalAlpha + verticalAlpha) * 0.5f));
			vertexHelper.SetUIVertex(vertex, i);
		}
	}
}
