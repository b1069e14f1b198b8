/*
 * Helpers for showing a texture in a RawImage and for checking that a texture has a size.
 */
using UnityEngine;
using UnityEngine.UI;

public static class RawImageExtensions
{
	public static void CropToFill(this RawImage rawImage)
	{
		CropToFill(rawImage, rawImage.rectTransform);
	}

	public static void CropToFill(this RawImage rawImage, RectTransform rectTransform)
	{
		float textureAspect = (float)rawImage.texture.width / (float)rawImage.texture.height;
		float rectAspect = rectTransform.rect.width / rectTransform.rect.height;
		// For a 500×1000 texture in a 200×200 rect, the aspect is 0.5 and excessHeight = 400 - 200
		// = 200. This gives uv y 0.25 and height 0.5, which shows the middle half vertically at
		// full width.
		float excessHeight = rectTransform.rect.width / textureAspect - rectTransform.rect.height;
		rawImage.uvRect = new Rect(0f, 0.5f * textureAspect * excessHeight / rectTransform.rect.width, 1f, textureAspect / rectAspect);
	}

	/// <summary>A texture that exists and has a size (a failed download gives none).</summary>
	public static bool IsValid(this Texture2D texture)
	{
		return texture != null && texture.height > 0 && texture.width > 0;
	}
}
