/*
 * Flashes strings red when the evaluator reports a wrong-string result, counts each highlight down
 * every frame and clears it when time runs out. Initialize, called by Zenject injection,
 * subscribes to both evaluated-event streams while feedback is shown. It also sizes the string
 * objects from the open-string notes that are greater than -1. After a correct result, a wrong
 * result on that same string gets no highlight for the next PreventHighlightTime.
 */
using System;
using System.Runtime.CompilerServices;
using Drasaren.GameEvents;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using Zenject;

public class GuitarStringLighter : MonoBehaviour
{
	public static readonly Color WrongStringColor = Color.red;

	public static readonly Color HighlightStringColor = Color.green;

	private static readonly TimeSpan HighlightMinDuration = TimeSpan.FromSeconds(0.3);

	private static readonly TimeSpan PreventHighlightTime = TimeSpan.FromSeconds(2.0);

	/// <summary>
	/// Remaining highlight time per string index, where zero means unlit; the six slots bound which
	/// indexes can light.
	/// </summary>
	private readonly TimeSpan[] lightTimeLeft = new TimeSpan[6];

	private TimeSpan preventHighlightTimer = TimeSpan.Zero;

	private int? prevCorrectString;

	private bool checkOppositeString;

	[SerializeField]
	private StringObjects stringsRef;

	[Inject]
	public void Initialize(DifficultyLevel difficulty, WelEvaluator evaluator, FeedbackModel feedbackModel)
	{
		Observable.Merge(evaluator.EventEvaluated, evaluator.AutopauseWrongEventEvaluated).WhileTrue(feedbackModel.ShowFeedbackToUser, null).Subscribe(delegate(EventSuccessAndTiming t)
		{
			HighlightStringIfNeeded(t);
		}).AddTo(this);
		int num = evaluator.GetOpenStringMidiNotes().CountEntriesGreaterThan((sbyte)(-1));
		// Opposite-string mistakes are highlighted only at difficulty level 0, or up to level 1 on
		// BASS_2042.
		int num2 = ((difficulty.Instrument == Instrument.BASS_2042) ? 1 : 0);
		checkOppositeString = difficulty.Level <= num2;
		stringsRef.SetStringCount(num);
	}

	private void Update()
	{
		TimeSpan timeSpan = Time.deltaTime.SecondsToTimeSpan();
		for (int i = 0; i < lightTimeLeft.Length; i++)
		{
			// Unlit strings are skipped, so each highlight triggers ClearString only once.
			if (!(lightTimeLeft[i] <= TimeSpan.Zero))
			{
				TimeSpan timeSpan2 = lightTimeLeft[i] - timeSpan;
				if (timeSpan2 <= TimeSpan.Zero)
				{
					lightTimeLeft[i] = TimeSpan.Zero;
					stringsRef.ClearString(i);
				}
				else
				{
					lightTimeLeft[i] = timeSpan2;
				}
			}
		}
		if (preventHighlightTimer > TimeSpan.Zero)
		{
			preventHighlightTimer -= timeSpan;
		}
		else
		{
			// Once the suppression window runs out, the remembered correct string is forgotten.
			prevCorrectString = null;
		}
	}

	private void HighlightStringIfNeeded(EventSuccessAndTiming eventResult)
	{
		if (!base.isActiveAndEnabled)
		{
			return;
		}
		if (eventResult.Success)
		{
			prevCorrectString = FretsAndActions.GetFirstPitchedStringIndex(eventResult.Event);
			preventHighlightTimer = PreventHighlightTime;
			return;
		}
		int? wrongStringIndex = eventResult.WrongStringIndex;
		if (preventHighlightTimer >= TimeSpan.Zero && prevCorrectString.HasValue && wrongStringIndex.HasValue && prevCorrectString.Value == wrongStringIndex.Value)
		{
			return;
		}
		int? wrongStringIndex2 = eventResult.WrongStringIndex;
		if (!wrongStringIndex2.HasValue)
		{
			return;
		}
		if (!checkOppositeString)
		{
			EventSuccessAndTiming.WrongStringType wrongStringKind = eventResult.WrongStringKind;
			if (wrongStringKind == EventSuccessAndTiming.WrongStringType.Opposite)
			{
				return;
			}
		}
		int? wrongStringIndex3 = eventResult.WrongStringIndex;
		int value = wrongStringIndex3.Value;
		// Stays lit for the note's duration, but for at least 0.3 s.
		lightTimeLeft[value] = TimeExtensions.Max(eventResult.Event.Time.Duration, HighlightMinDuration);
		stringsRef.SetStringColor(value, WrongStringColor);
	}
}
