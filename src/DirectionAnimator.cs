/*
 * Slides a RectTransform between its anchored position at Awake and a point off to HideDirection.
 * Show and Hide only set State. Update moves a 0–1 progress t according to State, settles State to
 * In or Out at the ends, and writes the position every frame.
 */
using UnityEngine;
using Drasaren.DSPUtilities;
using System;

/// <summary>
/// Animates the target RectTransform to InPosition depending on the FadeState
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class DirectionAnimator : MonoBehaviour
{
	/// <summary>
	/// The direction to which the target RectTransform will be moved to
	/// </summary>
	public Direction HideDirection;
	public FadeState State;

	private RectTransform rectTransform;

	/// <summary>
	/// inPosition is read in Awake, so the layout must already be in place by then.
	/// </summary>
	private Vector2 inPosition;
	private Vector2 inTangent;
	private Vector2 outPosition;
	private Vector2 outTangent;

	private float t;
	public float AnimationDuration = 0.3f;

	private void Awake()
	{

		rectTransform = transform as RectTransform;
		inPosition = rectTransform.anchoredPosition;
		outPosition = CalculateOutPosition();
		inTangent = outPosition - inPosition;
		outTangent = Vector2.zero;
		// State set in the inspector picks the start: In starts at t 1, and any other value starts
		// at t 0 and snaps to outPosition.
		if (State == FadeState.In)
		{
			t = 1f;
		}
		else
		{
			rectTransform.anchoredPosition = outPosition;
		}
	}

	public void Show()
	{
		if (State == FadeState.In)
		{
			return;
		}
		State = FadeState.Appearing;
	}

	public void Hide()
	{
		if (State == FadeState.Out)
		{
			return;
		}
		State = FadeState.Disappearing;
	}

	void Update()
	{
		switch (State)
		{
			case FadeState.Appearing:
				// With AnimationDuration 0.3, t covers the full range in about 0.3 seconds; a zero
				// duration makes the step infinite, so t jumps straight to the end state.
				t += Time.smoothDeltaTime / AnimationDuration;
				break;
			case FadeState.Disappearing:
				t -= Time.smoothDeltaTime / AnimationDuration;
				break;
		}
		// Leaving the range ends the transition; in the In and Out states t does not move, but the
		// position is still rewritten.
		if (t > 1f)
		{
			State = FadeState.In;
			t = 1f;
		}
		else if (t < 0f)
		{
			State = FadeState.Out;
			t = 0f;
		}
		rectTransform.anchoredPosition = Interpolation.Hermite(outPosition, outTangent, inPosition, inTangent, t);
	}

	private Vector2 CalculateOutPosition()
	{
		switch (HideDirection)
		{
			case Direction.Left:
				// The out position is absolute, not offset from inPosition: with a width of 200,
				// Left places x at -200 whatever the starting x.
				return new Vector2(-rectTransform.rect.width, inPosition.y);
			case Direction.Right:
				return new Vector2(rectTransform.rect.width, inPosition.y);
			case Direction.Up:
				return new Vector2(inPosition.x, rectTransform.rect.height);
			case Direction.Down:
				return new Vector2(inPosition.x, -rectTransform.rect.height);
			default:
				// Enum values outside the four named ones throw.
				throw new NotImplementedException();
		}
	}

	public enum Direction
	{
		Left,
		Right,
		Up,
		Down
	}
}
