using UnityEngine;

namespace ExtensionMethods
{
	/// <summary>
	/// Placing and measuring UI rectangles in the space of their canvas (the tab editor's popups
	/// and camera).
	/// </summary>
	public static class RectTransformExtensions
	{
		/// <summary>
		/// Puts rectTransform on the world position of target, moved by offset given in canvas
		/// units (scaled by the canvas's scale into world units).
		/// </summary>
		public static void TranslateRectTransformIntoCanvasSpace(RectTransform rectTransform, Transform target, Canvas canvas, Vector2 offset)
		{
			Vector3 canvasScale = canvas.transform.lossyScale;
			rectTransform.position = target.position + Vector3.Scale(new Vector3(offset.x, offset.y, 0f), canvasScale);
		}

		/// <summary>The width that the rectangle covers in world units (left to right corner).</summary>
		public static float GetViewWidth(RectTransform rectTransform)
		{
			var corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);
			return corners[2].x - corners[0].x;
		}
	}
}
