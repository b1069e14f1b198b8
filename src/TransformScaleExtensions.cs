using UnityEngine;

/// <summary>
/// Uniform scaling: the same factor on all three axes (0 hides an item before it grows in).
/// </summary>
public static class TransformScaleExtensions
{
	public static void SetScale(this Transform transform, float scale)
	{
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
