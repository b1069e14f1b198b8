using UnityEngine;

using Drasaren.DSPUtilities;
using UnityEngine.UI;

/// <summary>
/// Animates LayoutElement by expanding from 0 height
/// </summary>
[RequireComponent(typeof(LayoutElement))]
public class Expander : Fader
{
	/// <summary>
	/// The LayoutElement that will be animated
	/// </summary>
	public LayoutElement LayoutElement;

	private RectTransform canvasRectTransform;

	protected override void Awake()
	{
		base.Awake();
		// canvasGroup is assigned in Fader.Awake, so base.Awake has to run first.
		canvasRectTransform = canvasGroup.transform as RectTransform;
	}

	protected override void Animate(float t)
	{
		base.Animate(t);
		// Height eases from 0 to the CanvasGroup rect's height, with flat tangents at both ends.
		LayoutElement.preferredHeight = Interpolation.Hermite(0f, 0f, canvasRectTransform.rect.height, 0f, t);
	}
}
