/*
 * Sets every child Graphic, inactive ones included, to either HighlightColor or DefaultColor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonHighlighter : MonoBehaviour
{
	public Color DefaultColor = Color.white;
	public Color HighlightColor = Color.magenta;

	private Graphic[] graphics;

	private void Awake()
	{
		graphics = GetComponentsInChildren<Graphic>(true);
	}

	public void Highlight(bool highlight)
	{
		// Before Awake has cached the graphics, calls do nothing.
		if (graphics == null)
		{
			return;
		}
		var targetColor = highlight ? HighlightColor : DefaultColor;
		foreach (var graphic in graphics)
		{
			graphic.color = targetColor;
		}
	}
}
