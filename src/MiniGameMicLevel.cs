/*
 * Shows the live microphone level from the current exercise song's WelEvaluator on a slider,
 * coloured red below 0.05 and green otherwise.
 */
using System;
using UniRx;
using UnityEngine;

public class MiniGameMicLevel : MonoBehaviour
{
	private IDisposable levelSubscription;

	void Start() { Init(); }

	void OnEnable () { Init(); }

	public UISlider slider;
	public UISprite sliderImage;

	private ExerciseSong               exerSong;
	private Drasaren.WelEvaluator.WelEvaluator welObject;

	private float redMicValue = 0.05f;

	private void OnDestroy()
	{
		Disposable.SafeDispose(ref levelSubscription);
	}

	/// <summary>
	/// Called from both Start and OnEnable; stops early when there is no exercise song or
	/// evaluator, and each new subscription replaces the stored one, which OnDestroy disposes.
	/// </summary>
	private void Init()
	{
		exerSong = LanleTor.Instance.GetExerciseSong();

		if (exerSong == null)
		{
			return;
		}

		welObject = exerSong.GetWelEvaluator();

		if (welObject == null)
		{
			return;
		}

		Disposable.SafeAssign(ref levelSubscription, welObject.RmsMicMinusCrosstalk.Subscribe(SetLevel));
	}

	void SetLevel(float level)
	{
		slider.value = level;

		if (slider.value < redMicValue)
		{
			sliderImage.color = MiniGame.redMic;
		}
		else
		{
			sliderImage.color = MiniGame.greenMic;
		}
	}
}
