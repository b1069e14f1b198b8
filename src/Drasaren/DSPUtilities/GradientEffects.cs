/*
 * Mesh effects that recolour a UI Graphic's vertices by their position. Most of them scan the
 * vertex stream for the mesh's horizontal and/or vertical extent, then rewrite each vertex with a
 * value lerped by its relative position. That value is an alpha or colour running left to right or
 * top to bottom, or the average of a horizontal and a vertical alpha ramp. TextLimitGradient
 * instead fades out text past a width limit and rebuilds the mesh from the edited triangle stream.
 * The vertex lists are fields that are cleared on each call, so their storage is reused.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drasaren.DSPUtilities
{
	[ExecuteInEditMode]
	public class AlphaGradient : BaseMeshEffect
	{
		[Range(0, 255)]
		public int LeftAlpha = 255;

		[Range(0, 255)]
		public int RightAlpha = 0;

		/// <summary>
		/// Scratch vertex, filled and written back for each index.
		/// </summary>
		UIVertex vertex;
		System.Collections.Generic.List<UIVertex> vertices = new System.Collections.Generic.List<UIVertex>();

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive() || vh.currentVertCount == 0)
				return;

			// GetUIVertexStream gives the triangle-expanded list, with shared corners repeated;
			// here it is only used to find the extent.
			vertices.Clear();
			vh.GetUIVertexStream(vertices);

			float minPosX = vertices[0].position.x;
			float maxPosX = vertices[0].position.x;

			for (int i = 1; i < vertices.Count; ++i)
			{
				var posX = vertices[i].position.x;

				if (posX > maxPosX)
					maxPosX = posX;
				else if (posX < minPosX)
					minPosX = posX;
			}

			var width = maxPosX - minPosX;

			for (int i = 0; i < vh.currentVertCount; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);

				// The fraction measures distance from the right edge, so a vertex at maxPosX gets
				// RightAlpha and one at minPosX gets LeftAlpha. With width 100, LeftAlpha 255 and
				// RightAlpha 0, a vertex 25 units from the right gets 63.75, cast to 63.
				var alpha = (byte)Mathf.Lerp(RightAlpha, LeftAlpha, (maxPosX - vertex.position.x) / width);

				// RGB is kept; only alpha changes.
				vertex.color = new Color32(vertex.color.r, vertex.color.g, vertex.color.b, alpha);

				vh.SetUIVertex(vertex, i);
			}
		}
	}

	[RequireComponent(typeof(Graphic))]
	public class ColorGradient : BaseMeshEffect
	{
		public Color32 LeftColor = Color.white;

		public Color32 RightColor = Color.black;

		UIVertex vertex;
		System.Collections.Generic.List<UIVertex> vertices = new System.Collections.Generic.List<UIVertex>();

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive() || vh.currentVertCount == 0)
				return;

			vertices.Clear();
			vh.GetUIVertexStream(vertices);

			float minPosX = vertices[0].position.x;
			float maxPosX = vertices[0].position.x;

			for (int i = 1; i < vertices.Count; ++i)
			{
				var posX = vertices[i].position.x;

				if (posX > maxPosX)
					maxPosX = posX;
				else if (posX < minPosX)
					minPosX = posX;
			}

			var width = maxPosX - minPosX;

			for (int i = 0; i < vh.currentVertCount; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);

				// Color32.Lerp clamps the fraction to the range 0 to 1, so the left edge gets
				// LeftColor and the right edge gets RightColor.
				vertex.color = Color32.Lerp(RightColor, LeftColor, (maxPosX - vertex.position.x) / width);
				vh.SetUIVertex(vertex, i);
			}
		}
	}

	[ExecuteInEditMode]
	public class DiagonalAlphaGradient : BaseMeshEffect
	{
		[Range(0, 255)]
		public int LeftTopAlpha = 255;

		[Range(0, 255)]
		public int RightBottomAlpha = 0;

		UIVertex vertex;
		System.Collections.Generic.List<UIVertex> vertices = new System.Collections.Generic.List<UIVertex>();

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive() || vh.currentVertCount == 0)
				return;

			vertices.Clear();
			vh.GetUIVertexStream(vertices);

			float minPosX = vertices[0].position.x;
			float maxPosX = vertices[0].position.x;
			float minPosY = vertices[0].position.y;
			float maxPosY = vertices[0].position.y;

			for (int i = 1; i < vertices.Count; ++i)
			{
				var posX = vertices[i].position.x;

				if (posX > maxPosX)
					maxPosX = posX;
				else if (posX < minPosX)
					minPosX = posX;

				var posY = vertices[i].position.y;

				if (posY > maxPosY)
					maxPosY = posY;
				else if (posY < minPosY)
					minPosY = posY;
			}

			var xWidth = maxPosX - minPosX;
			var yWidth = maxPosY - minPosY;

			for (int i = 0; i < vh.currentVertCount; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);

				// The horizontal term runs from RightBottomAlpha at the right to LeftTopAlpha at
				// the left; the vertical term runs from LeftTopAlpha at the top to
				// RightBottomAlpha at the bottom.
				var alpha1 = Mathf.Lerp(RightBottomAlpha, LeftTopAlpha, (maxPosX - vertex.position.x) / xWidth);
				var alpha2 = Mathf.Lerp(LeftTopAlpha, RightBottomAlpha, (maxPosY - vertex.position.y) / yWidth);

				var alpha = alpha1 + alpha2;

				// Averaging gives LeftTopAlpha at the top-left corner and RightBottomAlpha at the
				// bottom-right. The other two corners get the mean of both: 127 for the defaults
				// 255 and 0.
				vertex.color = new Color32(vertex.color.r, vertex.color.g, vertex.color.b, (byte)((alpha) * 0.5f));

				vh.SetUIVertex(vertex, i);
			}

		}
	}

	[RequireComponent(typeof(Text))]
	public class TextLimitGradient : BaseMeshEffect
	{
		/// <summary>
		/// Length in mesh units over which glyphs fade from their own alpha to zero before the
		/// cut-off.
		/// </summary>
		const float GradientWidth = 40;

		[Tooltip("Maximum width of text. Set to zero for dynamic width based on rect width.")]
		public int MaxWidth;

		RectTransform rectTransform;
		System.Collections.Generic.List<UIVertex> vertices = new System.Collections.Generic.List<UIVertex>();

		/// <summary>
		/// True only after a call that applied the fade, and false after a call that found the text
		/// fits.
		/// </summary>
		public bool Enabled { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			rectTransform = transform as RectTransform;
		}

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive() || vh.currentVertCount == 0)
				return;

			var rectWidth = rectTransform.rect.width;
			// The cut-off is measured from the text's leftmost vertex: MaxWidth if it is positive,
			// otherwise the rect width.
			var gradientX = MaxWidth > 0 ? MaxWidth : rectWidth;

			if (MaxWidth > 0)
			{
				// With a fixed MaxWidth, a rect no wider than that limit leaves the mesh
				// unchanged.
				if (rectWidth <= MaxWidth)
				{
					Enabled = false;
					return;
				}
			}

			vertices.Clear();
			vh.GetUIVertexStream(vertices);

			// Get minimun and maximum X positions.
			float minPosX = vertices[0].position.x;
			float maxPosX = vertices[0].position.x;

			for (int i = 0; i < vertices.Count; ++i)
			{
				var posX = vertices[i].position.x;

				if (posX > maxPosX)
					maxPosX = posX;
				else if (posX < minPosX)
					minPosX = posX;
			}

			float width = maxPosX - minPosX;

			// Text must be wider than the cut-off by at least 3 units before it fades, so text
			// that only just fits is left alone.
			if (width < gradientX + 3)
			{
				Enabled = false;
				return;
			}

			// x2 is the absolute cut-off x, and fading starts GradientWidth before it. With
			// minPosX -100 and MaxWidth 150, x2 is 50 and the fade runs from 10 to 50, so a vertex
			// at 30 keeps half its alpha.
			float x2 = gradientX + minPosX;
			float gradientX2 = x2 - GradientWidth;

			// Update vertices
			for (int i = 0; i < vertices.Count; ++i)
			{
				UIVertex vertex = vertices[i];
				float posX = vertex.position.x;

				if (posX >= gradientX2)
				{
					byte alpha;

					if (posX < x2)
					{
						alpha = (byte) Mathf.Lerp(0, vertex.color.a, (x2 - posX) / GradientWidth);
					}
					else
					{
						// Vertices at or past the cut-off become fully transparent.
						alpha = 0;
					}

					vertex.color = new Color32(vertex.color.r, vertex.color.g, vertex.color.b, alpha);

					vertices[i] = vertex;
				}
			}

			// The edits were made on the triangle stream, so the mesh is rebuilt from it rather
			// than updated index by index.
			vh.Clear();
			vh.AddUIVertexTriangleStream(vertices);
			Enabled = true;
		}
	}

	[ExecuteInEditMode]
	public class VerticalAlphaGradient : BaseMeshEffect
	{
		[Range(0, 255)]
		public int TopAlpha = 255;

		[Range(0, 255)]
		public int BottomAlpha = 0;

		UIVertex vertex;
		System.Collections.Generic.List<UIVertex> vertices = new System.Collections.Generic.List<UIVertex>();

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive() || vh.currentVertCount == 0)
				return;

			vertices.Clear();
			vh.GetUIVertexStream(vertices);

			float minPosY = vertices[0].position.y;
			float maxPosY = vertices[0].position.y;

			for (int i = 1; i < vertices.Count; ++i)
			{
				var posY = vertices[i].position.y;

				if (posY > maxPosY)
					maxPosY = posY;
				else if (posY < minPosY)
					minPosY = posY;
			}

			var height = maxPosY - minPosY;

			for (int i = 0; i < vh.currentVertCount; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);

				// The top vertex (maxPosY) gets TopAlpha and the bottom one gets BottomAlpha, with
				// the fraction measured down from the top.
				var alpha = (byte)Mathf.Lerp(TopAlpha, BottomAlpha, (maxPosY - vertex.position.y) / height);

				vertex.color = new Color32(vertex.color.r, vertex.color.g, vertex.color.b, alpha);

				vh.SetUIVertex(vertex, i);
			}
		}
	}

	[RequireComponent(typeof(Graphic))]
	public class VerticalColorGradient : BaseMeshEffect
	{
		public Color32 TopColor = Color.white;

		public Color32 BottomColor = Color.black;

		UIVertex vertex;
		System.Collections.Generic.List<UIVertex> vertices = new System.Collections.Generic.List<UIVertex>();

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive() || vh.currentVertCount == 0)
				return;

			vertices.Clear();
			vh.GetUIVertexStream(vertices);

			float minPosY = vertices[0].position.y;
			float maxPosY = vertices[0].position.y;

			for (int i = 1; i < vertices.Count; ++i)
			{
				var posY = vertices[i].position.y;

				if (posY > maxPosY)
					maxPosY = posY;
				else if (posY < minPosY)
					minPosY = posY;
			}

			var height = maxPosY - minPosY;

			for (int i = 0; i < vh.currentVertCount; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);

				// The top vertex gets TopColor and the bottom one BottomColor; Color32.Lerp clamps
				// the fraction.
				vertex.color = Color32.Lerp(TopColor, BottomColor, (maxPosY - vertex.position.y) / height);
				vh.SetUIVertex(vertex, i);
			}
		}
	}
}
