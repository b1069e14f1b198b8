using UnityEngine.UI;

/// <summary>
/// Opacity of a UI graphic: sets the alpha of its colour and keeps red, green and blue.
/// </summary>
public static class GraphicOpacityExtensions
{
	public static void SetOpacity(this Graphic graphic, float opacity)
	{
		var color = graphic.color;
		color.a = opacity;
		graphic.color = color;
	}
}
