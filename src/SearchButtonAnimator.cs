/*
 * Slides a RectTransform between its anchored position and a point 100 units to its right, using
 * the progress that AnimatorBase supplies.
 */
using UnityEngine;

using Drasaren.DSPUtilities;

/// <summary>
/// Slides the search button in from the right
/// </summary>
public class SearchButtonAnimator : AnimatorBase
{
	private RectTransform rectTransform;
	private Vector2 inPosition;
	private Vector2 outPosition;

	protected override void Awake()
	{
		rectTransform = transform as RectTransform;
		inPosition = rectTransform.anchoredPosition;
		outPosition = new Vector2(inPosition.x + 100f, inPosition.y);

		// AnimatorBase.Awake calls Animate right away, so both positions must be set before it
		// runs.
		base.Awake();
	}

	protected override void Animate(float t)
	{
		rectTransform.anchoredPosition = Interpolation.Hermite(outPosition, Vector2.zero, inPosition, Vector2.zero, t);
	}
}
