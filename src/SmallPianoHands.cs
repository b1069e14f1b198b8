using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays hands for piano exercises (<see cref="EPianoHands"/>)
/// </summary>
public class SmallPianoHands : MonoBehaviour
{

	public RectTransform backgroundRect;

	public Graphic leftHand;

	public Graphic rightHand;

	/// <summary>
	/// Shows the hands.
	/// </summary>
	/// <param name="leftHandEnabled">If set to <c>true</c> left hand enabled.</param>
	/// <param name="rightHandEnabled">If set to <c>true</c> right hand enabled.</param>
	public void ShowHands(bool leftHandEnabled, bool rightHandEnabled)
	{
		// Unused hands are dimmed to 0.3 alpha rather than hidden, so both hands always stay
		// visible.
		SetAlpha(leftHand, leftHandEnabled ? 1.0f : PianoHandsAlpha);
		SetAlpha(rightHand, rightHandEnabled ? 1.0f : PianoHandsAlpha);
	}

	const float PianoHandsAlpha = 0.3f;

	/// <summary>
	/// Graphic.color is a struct, so it is copied, changed and assigned back.
	/// </summary>
	public static void SetAlpha(Graphic graphic, float alpha)
	{
		var color = graphic.color;
		color.a = alpha;
		graphic.color = color;
	}
}
