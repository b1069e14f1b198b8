using UnityEngine;

using Drasaren.DSPUtilities;

/// <summary>
/// Animates the target CanvasGroup's alpha by the value of Interpolator
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class Fader : AnimatorBase
{
	/// <summary>
	/// The target CanvasGroup to be animated
	/// </summary>
	protected CanvasGroup canvasGroup;

	protected override void Awake()
	{
		// canvasGroup must be set before base.Awake, which calls Animate for the starting pose.
		canvasGroup = GetComponent<CanvasGroup>();
		base.Awake();
	}

	protected override void Animate(float t)
	{
		// Alpha follows t directly: 0 is hidden and 1 is fully visible.
		canvasGroup.alpha = t;
	}
}
