/*
 * Tints a UI graphic with a horizontal color gradient. ModifyMesh finds the mesh's x extent from
 * the vertex stream, then replaces every vertex color by its position between RightColor on the
 * right edge and LeftColor on the left.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class ColorGradient : BaseMeshEffect {
	public Color32 LeftColor = Color.white;
	public Color32 RightColor = Color.black;

	private List<UIVertex> vertices = new List<UIVertex>();
    private UIVertex vertex;

	public ColorGradient() : base() {}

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
			// The whole Color32 is replaced, so the vertex's own color and alpha are lost; a
			// vertex at minX gets t=1 and thus LeftColor, one at maxX gets t=0 and thus
			// RightColor.
			vertex.color = Color32.Lerp(RightColor, LeftColor, (maxPositionX - vertex.position.x) / width);
			vertexHelper.SetUIVertex(vertex, i);
		}
	}
}
