/*
 * Runs mastery practice over a looping audio track. Notes evaluated inside the loop are counted,
 * and each time the loop wraps the hit ratio appears in a popup. With Auto on, that ratio moves
 * the hiding level up or down, and at the top level it advances through time ranges built from the
 * exercise parts. Show binds the track, evaluator, exercise data and tempo track so Zenject can
 * call Initialize. OnDestroy resets the shared MasteryMode state and stops the looping.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using Drasaren.WelEvaluator;
using System.Collections.Generic;

public class MasteryModeUI : MenuPage<MasteryModeUI>
{
	public Slider ModeSlider;
	public Image[] SliderIcons;
	public Image AutoButtonCircle;
	public Text AutoButtonText;
	public GameObject NextButton;
	public GameObject PrevButton;
	public MasteryModePopup Popup;

	private ExerciseAudioTrack audioTrack;
	private WelEvaluator welEvaluator;
	private ExerciseData exerciseData;
	private TempoTrack tempoTrack;
	private NotationManager notationManager;

	private int correctEvents;
	private int totalEvents;

	/// <summary>
	/// Above 0.9 raises the hiding level and below 0.7 lowers it; scores in between, including
	/// exactly 0.9 or 0.7, keep it.
	/// </summary>
	private const float AutoUpRatio = 0.9f;
	private const float AutoDownRatio = 0.7f;

	private const string MessageDoneSong = "Congrats!\nYou learned this song.";
	private const string MessageDonePart = "Congrats!\nYou learned this part.";
	private const string MessageMaxCombined = "{0}%\nGreat! Let’s put it together.";
	private const string MessageMaxNextPart = "{0}%\nGreat! Let’s learn the next part.";
	private const string MessageUp = "{0}%\nGreat! Making it harder.";
	private const string MessageMid = "{0}%\nGood! Let’s play it again.";
	private const string MessageDown = "{0}%\nMaking it easier.";
	private const string MessageMin = "{0}%\nLet’s play it again.";
	private const string MessageNotAuto = "{0}%";

	private int currentSequence = 0;
	/// <summary>
	/// Ranges that Auto mode loops through, built by PrepareOuterLoop and indexed by
	/// currentSequence.
	/// </summary>
	private List<TimeRange> sequences = new List<TimeRange>();

	public static void Show(ExerciseAudioTrack audioTrack, WelEvaluator welEvaluator, ExerciseData exerciseData, TempoTrack tempoTrack)
	{
		CreateInstance(container =>
		{
			container.BindInstance<ExerciseAudioTrack>(audioTrack).AsSingle();
			container.BindInstance<WelEvaluator>(welEvaluator).AsSingle();
			container.BindInstance<ExerciseData>(exerciseData).AsSingle();
			container.BindInstance<TempoTrack>(tempoTrack).AsSingle();
		});
		Instance.Open();
	}

	public static void Hide()
	{
		if (Instance == null)
		{
			return;
		}
		Instance.Close();
	}

	[Inject]
	public void Initialize(ExerciseAudioTrack audioTrack, WelEvaluator welEvaluator, ExerciseData exerciseData, TempoTrack tempoTrack, NotationManager notationManager)
	{
		Analytics.TrackEvent("Mastery Mode", null);
		this.audioTrack = audioTrack;
		this.welEvaluator = welEvaluator;
		this.exerciseData = exerciseData;
		this.tempoTrack = tempoTrack;
		this.notationManager = notationManager;
		this.audioTrack.Loop = true;
		this.audioTrack.OnExerciseAudioTrackLooped += HandleLoop;

		welEvaluator.EventEvaluated.Subscribe(OnEventEvaluated).AddTo(this);
		MasteryMode.Level = MasteryMode.HidingLevel.HiddenBallAndTiming;
		MasteryMode.Auto.Value = false;
		UpdateIconColors();
		ResetLoopScores();

		// force fret notation while using mastery mode
		notationManager.SetGuitarNotation(NotationManager.GuitarNotation.Fret);
		// Auto was set false above, so this toggle always opens the page in Auto mode, building
		// the ranges and setting the skip buttons.
		OnAutoButtonClicked();
	}

	protected override void OnDestroy()
	{
		MasteryMode.Level = MasteryMode.HidingLevel.Inactive;
		MasteryMode.Auto.Value = false;
		this.audioTrack.Loop = false;
		this.audioTrack.OnExerciseAudioTrackLooped -= HandleLoop;

		// restore the notation that got changed when we started mastery mode
		if (MainGameplayController.Instance && MainGameplayController.Instance.InMainGamePlay)
		{
			MainGameplayController.Instance.Restart();
		}

		base.OnDestroy();
	}

	public void OnSliderValueChanged(float value)
	{
		// The float is truncated to an int and cast straight to a level.
		MasteryMode.Level = (MasteryMode.HidingLevel)((int)value);
		UpdateIconColors();
		Analytics.TrackUIEvent("Mastery Mode Level " + MasteryMode.Level, null, true, false);
	}

	public void OnAutoButtonClicked()
	{
		MasteryMode.Auto.Value = !MasteryMode.Auto.Value;
		Color color = MasteryMode.Auto.Value ? (Color)Colors.Green : Color.white;
		this.AutoButtonCircle.color = color;
		this.AutoButtonText.color = color;

		if (MasteryMode.Auto.Value)
		{
			PrepareOuterLoop();
		}
		UpdateSkipButtons();
		Analytics.TrackUIEvent("Mastery Mode Auto " + (MasteryMode.Auto.Value ? "On" : "Off"), null, true, false);
	}

	private void UpdateIconColors()
	{
		var mastery = (int)MasteryMode.Level;
		for (int i = 0; i < SliderIcons.Length; ++i)
		{
			// Inactive (-1) matches no index, so every icon turns white.
			SliderIcons[i].color = i == mastery ? Color.black : Color.white;
		}
	}

	private void UpdateSlider()
	{
		ModeSlider.value = (float)((int)MasteryMode.Level);
		UpdateIconColors();
	}

	private void HandleLoop(TimeSpan arg)
	{
		// Uses the counts since the last reset: 15 of 20 notes gives 0.75, shown as 75%, and in
		// Auto mode the level stays the same. With no notes counted, the float division gives NaN
		// instead of throwing, and every comparison with NaN is false.
		float score = (float)correctEvents / (float)totalEvents;
		string message = MessageNotAuto;
		Color color = Colors.Green;
		if (MasteryMode.Auto.Value)
		{
			MasteryMode.HidingLevel level = MasteryMode.Level;
			var nextLevel = MasteryMode.Level;

			if (score < AutoDownRatio)
			{
				// Level never drops below 0; at 0 only the message differs.
				nextLevel = (MasteryMode.HidingLevel)(Math.Max((int)MasteryMode.Level - 1, 0));
				if ((int)level > 0)
				{
					message = MessageDown;
				}
				else
				{
					message = MessageMin;
				}
			}
			else if (score > AutoUpRatio)
			{
				// Capped at 2; at level 2 a further pass moves to the next range instead.
				nextLevel = (MasteryMode.HidingLevel)(Math.Min((int)MasteryMode.Level + 1, 2));
				color = Colors.Green;
				if ((int)level < 2)
				{
					message = MessageUp;
				}
				else
				{
					if (currentSequence < sequences.Count - 1)
					{
						// Even indices are cumulative ranges, so the next range is a new single
						// part; odd indices are single parts, so the next range joins everything
						// so far. The level goes back to 0 for the new range.
						message = currentSequence % 2 == 0 ? MessageMaxNextPart : MessageMaxCombined;
						nextLevel = MasteryMode.HidingLevel.HiddenBallAndTiming;
						SetCurrentSequence(currentSequence + 1);
					}
					else
					{
						// The last range is mastered: playback pauses, and the message depends on
						// whether the full song is playing.
						MainGameplayController.Instance.TogglePause();
						message = MainGameplayController.Instance.PlayingFullSong ? MessageDoneSong : MessageDonePart;
						Analytics.TrackEvent("Mastery Mode Completed", null);
					}
				}
			}
			else
			{
				message = MessageMid;
			}
			MasteryMode.Level = nextLevel;
			UpdateSlider();
		}

		// Inserts the whole-number percentage; messages without {0} pass through unchanged.
		message = string.Format(message, (int)(score * 100.0f));

		Popup.Show(message, color);

		ResetLoopScores();
	}

	/// <summary>
	/// Checks if the event time is within the sequence which loops over and returns true if yes.
	/// </summary>
	/// <param name="eventSuccessAndTiming">Event success and timing.</param>
	public bool EventIsInLoop(EventSuccessAndTiming eventSuccessAndTiming)
	{
		var time = eventSuccessAndTiming.Event.Time.Start;
		// Both loop bounds are inclusive.
		return audioTrack.LoopStartTime <= time && time <= audioTrack.LoopEndTime;
	}

	/// <summary>
	/// Called when a note or rest is evaluated
	/// </summary>
	private void OnEventEvaluated(EventSuccessAndTiming eset)
	{
		// While feedback is off, evaluations count neither as hits nor as misses.
		if (AdLessonController.Instance.NoFeedbackToUser)
			return;

		if (eset.Event.Type != ExerciseEventType.Note)
			return;

		if (EventIsInLoop(eset))
		{
			if (eset.Success)
			{
				correctEvents++;
			}
			totalEvents++;
		}
	}

	/// <summary>
	/// Called when score for current loop needs to be resetted
	/// </summary>
	private void ResetLoopScores()
	{
		correctEvents = 0;
		totalEvents = 0;
	}

	/// <summary>
	/// Called when initializing the outer loop to set up the loop sequence
	/// </summary>
	private void PrepareOuterLoop()
	{
		// For parts A, B, C this builds A, B, A–B, C, A–C: each later part alone, then everything
		// from the first part's start to its end, giving 2n−1 ranges. parts must not be empty.
		var parts = this.exerciseData.PartsInfo;
		sequences.Clear();
		System.TimeSpan time = parts[0].Range.Start;
		for (int i = 0; i < parts.Count; ++i)
		{
			if (i > 0)
			{
				sequences.Add(parts[i].Range);
			}
			sequences.Add(TimeRange.FromStartAndEnd(time, parts[i].Range.End));
		}
		SetCurrentSequence(0);
	}

	private void SetCurrentSequence(int index)
	{
		// Clamping turns steps past either end into the first or last range.
		index = Mathf.Clamp(index, 0, sequences.Count - 1);
		this.currentSequence = index;
		this.audioTrack.LoopStartTime = sequences[index].Start;
		this.audioTrack.LoopEndTime = sequences[index].End;
		var measureDuration = PracticeModeManager.GetMillisecondsPerMeasure(sequences[index].Start);
		// Playback starts one measure-duration before the range start, and the scores reset so
		// counts from the previous range are dropped.
		this.audioTrack.SeekPlaybackPosition(sequences[index].Start - measureDuration, true, true);
		ResetLoopScores();
		UpdateSkipButtons();
	}

	private void UpdateSkipButtons()
	{
		// Skip buttons appear only in Auto mode, and only where a neighbouring range exists.
		this.PrevButton.SetActive(MasteryMode.Auto.Value && currentSequence > 0);
		this.NextButton.SetActive(MasteryMode.Auto.Value && currentSequence < sequences.Count - 1);
	}

	public void SkipSequence(bool forward)
	{
		SetCurrentSequence(currentSequence + (forward ? 1 : -1));
		Analytics.TrackUIEvent("Mastery Mode Skip " + (forward ? "Forward" : "Backward"), null, true, false);
	}

	/// <summary>
	/// Checks if the given beat index is within the active sequence
	/// </summary>
	public bool IsBeatWithinLoop(int globalBeatIndex)
	{
		// Both loop times are mapped to the first beat of their bars, and the test is half-open,
		// so beats in the bar holding LoopEndTime fall outside. E.g. bar starts at beats 8 and 20
		// accept 8 through 19.
		var startBarIndex = tempoTrack.GetMeasureIndex(audioTrack.LoopStartTime);
		var measureStart = tempoTrack.BarStartIndices[startBarIndex];
		var endBarIndex = tempoTrack.GetMeasureIndex(audioTrack.LoopEndTime);
		var measureEnd = tempoTrack.BarStartIndices[endBarIndex];
		return globalBeatIndex >= measureStart && globalBeatIndex < measureEnd;
	}
}
