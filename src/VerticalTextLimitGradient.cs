/*
 * Fades the bottom 15 units of a Text's mesh from transparent to opaque when the text is treated
 * as truncated, and sets full alpha there otherwise. It copies all vertices, finds the lowest y,
 * then rewrites only the vertices within EffectDistance of it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class VerticalTextLimitGradient: BaseMeshEffect
{
	private Text text;

	private const float EffectDistance = 15f;

    protected override void Awake()
    {
        base.Awake();
        text = GetComponent<Text>();
    }

    public override void ModifyMesh(VertexHelper vertexHelper)
	{
		// Check if the text is truncated (some characters are hidden)
		var isTruncated = text.cachedTextGenerator.characterCount <= text.text.Length;

		var vertices = GetVertices(vertexHelper);

        UIVertex vertex;

        var minY = float.MaxValue;
        var maxY = float.MinValue;
		for (var i = 0; i < vertices.Count; i++)
		{
			if (vertices[i].position.y < minY)
			{
				minY = vertices[i].position.y;
			}

			if (vertices[i].position.y > maxY)
			{
				maxY = vertices[i].position.y;
			}
		}

		for (var i = 0; i < vertices.Count; i++)
		{
			vertex = vertices[i];
			// Vertices above the band keep their color unchanged.
			if (vertex.position.y > minY + EffectDistance)
			{
				continue;
			}

			var color = (Color)vertex.color;

			// E.g. minY -40 and a vertex at -34 give progress 0.4 and alpha 0.4; the original
			// alpha is replaced, not scaled.
			var progress = Mathf.InverseLerp(minY, minY + EffectDistance, vertex.position.y);
			color.a = isTruncated ? Mathf.Lerp(0f, 1f, progress) : 1f;
            vertex.color = color;

			vertexHelper.SetUIVertex(vertex, i);
		}
	}

	private static List<UIVertex> GetVertices(VertexHelper vertexHelper)
	{
		var vertices = new List<UIVertex>(vertexHelper.currentVertCount);
		var vertex = new UIVertex();
		for (var i = 0; i < vertexHelper.currentVertCount; i++)
		{
			// UIVertex is a struct, so each Add stores a copy and one variable can be reused; list
			// index matches mesh index for SetUIVertex.
			vertexHelper.PopulateUIVertex(ref vertex, i);
			vertices.Add(vertex);
		}

		return vertices;
	}
}
