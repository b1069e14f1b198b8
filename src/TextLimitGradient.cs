/*
 * Fades text out past a width limit by rewriting the vertex alphas in its mesh, ramping to zero
 * over the 40 units before the limit. The limit is MaxWidth, or the rect width when MaxWidth is
 * not positive, and Enabled tells whether the last processed mesh was faded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextLimitGradient : BaseMeshEffect
{
	private const float GradientWidth = 40;

	[Tooltip("Maximum width of text. Set to zero for dynamic width based on rect width.")]
	public int MaxWidth;

	private RectTransform rectTransform;
	private List<UIVertex> vertices = new List<UIVertex>();

	public bool Enabled { get; private set; }

	protected override void Awake()
	{
		base.Awake();

		rectTransform = transform as RectTransform;
	}

	public override void ModifyMesh(VertexHelper vh)
	{
		if (!IsActive() || vh.currentVertCount == 0)
		{
			return;
		}

		// Determine width
		float actualWidth = rectTransform.rect.width;

		float width;

		if(MaxWidth > 0)
		{
			if(actualWidth <= MaxWidth)
			{
				Enabled = false;
				return;
			}

			width = MaxWidth;
		}
		else
		{
			width = actualWidth;
		}
		
		// Get vertices
		vertices.Clear();
		vh.GetUIVertexStream(vertices);

		// Find mix and max
		float minX = vertices[0].position.x;
		float maxX = vertices[0].position.x;

		for(int i=0; i<vertices.Count; i++)
		{
			float x = vertices[i].position.x;

			if(x > maxX)
			{
				maxX = x;
			}
			else if(x < minX)
			{
				minX = x;
			}
		}

		// If width is less than set max width then...
		// Disable effect -or-
		// Position cut-off will be on text
		float sizeX = maxX - minX;

		if (sizeX < width + 3)
		{
			Enabled = false;
			return;
		}

		// Determine positions for gradient
		float startPos = width + minX;
		float endPos = startPos - GradientWidth;

		// Apply gradient
		for(int i=0; i<vertices.Count; i++)
		{
			UIVertex vertex = vertices[i];

			if (vertex.position.x < endPos)
			{
				continue;
			}

			byte alpha;

			if (vertex.position.x < startPos)
			{
				// Alpha falls linearly toward zero as x nears startPos: at x 80 in that example,
				// (100 - 80) / 40 = 0.5 gives half the original alpha.
				alpha = (byte)Mathf.Lerp(0, vertex.color.a, (startPos - vertex.position.x) / GradientWidth);
			}
			else
			{
				alpha = 0;
			}

			vertex.color = new Color32(vertex.color.r, vertex.color.g, vertex.color.b, alpha);

			vertices[i] = vertex;
		}

		// Update vertices
		vh.Clear();
		vh.AddUIVertexTriangleStream(vertices);

		Enabled = true;
	}
}
