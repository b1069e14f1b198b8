using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loads image data from a file path and displays it in this UI element.
/// </summary>
public class NativeGalleryImage : RawImage
{
	// Target size of the smaller image dimension when scaling
	private const int TargetImageSize = 512;


	public RectTransform PopoverOrigin;


	/// <summary>
	/// Retrieves a single image from the gallery, and then places it into this UI element.
	/// </summary>
	public virtual void GetGalleryImage()
	{
	}

	/// <summary>
	/// Compute the new image size after scaling the minimum dimension to <see cref="TargetImageSize"/>
	/// </summary>
	protected static Vector2 GetProportionalSize(Vector2 size)
	{
		float currentSize = Mathf.Min(size.x, size.y);
		// Example: 1024x768 has smaller side 768, so the multiplier is 512/768 and the result is
		// about 683x512. Aspect ratio is kept, and smaller images are scaled up.
		float multiplier = TargetImageSize / currentSize;
		return new Vector2(size.x * multiplier, size.y * multiplier);
	}

	protected static Texture2D MakeTexture(byte[] fileData)
	{
		// The 0x0 size is only a placeholder; the size comes from the decoded file data.
		Texture2D tex = new Texture2D(0, 0);
		tex.LoadImage(fileData); // This automatically resizes the texture if necessary
		return tex;
	}

	/// <summary>
	/// Reads the image at the given path and displays it.
	/// </summary>
	private void ReadImage(string path)
	{
		byte[] fileData = File.ReadAllBytes(path);
		Texture2D tex = MakeTexture(fileData);
		SetTexture(tex, path);
	}

	protected virtual void SetTexture(Texture2D texture, string path)
	{
		// Displays the image in this UI element
		this.texture = texture;
	}
}
