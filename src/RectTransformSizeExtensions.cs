using UnityEngine;

/// <summary>
/// Size and pivot of a RectTransform as the lyric slots and buttons read and set them.
/// </summary>
public static class RectTransformSizeExtensions
{
	/// <summary>The width of the rectangle (local units, before scaling).</summary>
	public static float Width(this RectTransform rectTransform)
	{
		return rectTransform.rect.width;
	}

	/// <summary>The smallest height the layout allows the rectangle: its LayoutElement's minHeight,
	/// 0 when it has none.</summary>
	public static float GetMinHeight(this RectTransform rectTransform)
	{
		var element = rectTransform.GetComponent<UnityEngine.UI.LayoutElement>();
		return element != null ? Mathf.Max(0f, element.minHeight) : 0f;
	}

	/// <summary>Sets the pivot only; the rectangle moves around the new pivot as in Unity.</summary>
	public static void SetPivot(this RectTransform rectTransform, Vector2 pivot)
	{
		rectTransform.pivot = pivot;
	}
}
