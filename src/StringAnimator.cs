/*
 * Animates one string's image when the pointer enters, leaves or presses it. Strings that sound
 * get a decaying vertical wobble, and muted strings get a color flash. PlayString ignores input
 * while an animation runs, before Initialize links a controller, and for Unplayable or Invalid
 * strings. Sounding strings also raise StringController.NotifyStringPlayed, which reaches the
 * diagram's synth. The resting position and color captured in Awake are restored on disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StringAnimator : MonoBehaviour, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler {

	[SerializeField]
	Image stringImage;

	[SerializeField]
	float animationAmplitude = 5f;

	[SerializeField]
	float animationDuration = 1f;

	[SerializeField]
	float colorTransitionSpeed = 10f;

	[SerializeField]
	Color cantPlayColor;

	IEnumerator playRoutine;
	float initialYPos;
	Color initialColor;
	bool animating;

	StringController stringController;

	void Awake()
	{
		initialYPos = stringImage.rectTransform.localPosition.y;
		initialColor = stringImage.color;
		animating = false;
	}

	void OnDisable()
	{
		// Deactivation halts coroutines, so without this reset animating could stay true and block
		// every later tap.
		animating = false;
		stringImage.color = initialColor;
		stringImage.rectTransform.SetLocalPositionY(initialYPos);
	}

	public void Initialize(StringController stringController)
	{
		this.stringController = stringController;
	}

	#region Animations Callbacks

	public void OnPointerEnter(PointerEventData eventData)
	{
		PlayString();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		PlayString();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		PlayString();
	}

	public void StopAnimations()
	{
		animating = false;
		stringImage.rectTransform.SetLocalPositionY(0f);

		if (playRoutine != null)
		{
			StopCoroutine(playRoutine);
		}

		stringImage.rectTransform.SetLocalPositionY(initialYPos);
	}
	#endregion

	#region Animations

	void PlayString()
	{
		if (!animating && stringController != null && stringController.State != StringController.StringStates.Unplayable && stringController.State != StringController.StringStates.Invalid)
		{
			switch (stringController.State)
			{
				case StringController.StringStates.Unplayed:
					playRoutine = StringCantPlayRoutine();
					break;
				case StringController.StringStates.Played:
				case StringController.StringStates.Pressed:
					// The two states excluded by the guard are the only ones without a case, so
					// playRoutine is always set before it starts.
					playRoutine = StringPlayRoutine(animationAmplitude);
					
					StringController.NotifyStringPlayed(stringController.MidiNoteIndex, stringController.MidiNoteOffset);
					break;
			}
			
			StartCoroutine(playRoutine);
		}
	}

	IEnumerator StringPlayRoutine(float amplitude)
	{
		animating = true;

		float t = 0;

		float startingPosition = initialYPos;
		float endPosition = 0.1f;

		// PingPong moves between 0 and 0.1; subtracting half centers the motion on the rest
		// position.
		float offset = endPosition * 0.5f;

		// With amplitude 5, divisor starts at 50, so the peak is 0.05 * 50 = 2.5. After 20 frames
		// it has shrunk to about 17.9, for a peak near 0.9.
		float divisor = amplitude / endPosition;

		while (t < animationDuration)
		{
			float m = Mathf.PingPong(t, endPosition);

			float position = (m - offset) * divisor;
			divisor = divisor * 0.95f;
			
			stringImage.rectTransform.SetLocalPositionY(startingPosition + position);
			
			t += Time.deltaTime;
			yield return null;
		}

		stringImage.rectTransform.SetLocalPositionY(startingPosition);
		animating = false;
	}

	IEnumerator StringCantPlayRoutine()
	{
		animating = true;
		
		float t = 0;
		
		while (t < 1f)
		{
			// With speed 10 the color returns from cantPlayColor to the resting color in about a
			// tenth of a second.
			t += Time.smoothDeltaTime * colorTransitionSpeed;
			t = Mathf.Clamp(t, 0f, 1f);

			stringImage.color = Color.Lerp(cantPlayColor, initialColor, t);
			
			yield return null;
		}

		animating = false;
	}
	#endregion

}
