/*
 * Keeps the latest exercise from an observable and computes note statistics from its events. Each
 * non-null update pushes the median note onto a static stream that all instances share. Instance
 * lookups use the open-string notes read from the evaluator at construction. The static overloads
 * and FindExtremumMidiValues use the exercise's own TuningNotes. Instance queries need an exercise
 * to have arrived first.
 */
using System;
using Drasaren.WelEvaluator;
using UniRx;

public class EvaluationEventsState
{
	/// <summary>
	/// This subject is static, so subscribers to CenterNoteChanged get medians from every instance.
	/// </summary>
	private static readonly Subject<int?> centerNoteChangedSubject = new Subject<int?>();
	public static readonly IObservable<int?> CenterNoteChanged = centerNoteChangedSubject;

	private ExerciseData exerciseData;

	private sbyte[] openStringValues;

	private readonly CompositeDisposable disposables = new CompositeDisposable();

	public EvaluationEventsState(
		IObservable<ExerciseData> exerciseDataChange,
		WelEvaluator evaluator)
	{
		openStringValues = evaluator.GetOpenStringMidiNotes();
		disposables.Add(
			exerciseDataChange.Subscribe(OnExerciseDataUpdate));
	}

	public void GetMinAndMaxNoteValues(ref int minNoteValue, ref int maxNoteValue)
	{
		// Starting from inverted bounds lets the first note replace both. An exercise with no
		// events returns min 127 and max 0.
		const sbyte min = 127;
		const sbyte max = 0;
		sbyte smallestNote = min;
		sbyte largestNote = max;
		foreach (ExerciseEvent noteEvent in exerciseData.EnumerateEvents())
		{
			// The value is narrowed to sbyte, which holds MIDI values 0 to 127.
			sbyte midiValue = (sbyte)GetMidiNoteValue(noteEvent);
			smallestNote = smallestNote < midiValue ? smallestNote : midiValue;
			largestNote = largestNote > midiValue ? largestNote : midiValue;
		}
		minNoteValue = smallestNote;
		maxNoteValue = largestNote;
	}

	public float GetCenterNoteBetweenMinAndMaxNotes()
	{
		int min = 0;
		int max = 0;
		GetMinAndMaxNoteValues(ref min, ref max);
		return GetCenterBetween(min, max);
	}

	public float GetCenterBetween(int note1, int note2)
	{
		// For example, notes 60 and 67 give 63.5.
		return (note1 + note2) / 2f;
	}

	public int GetFirstNoteValue()
	{
		return GetMidiNoteValue(exerciseData.FindFirstEventAtOrAfter(TimeSpan.Zero));
	}

	/// <summary>
	/// Returns null when the exercise has no event at or after time zero.
	/// </summary>
	public static int? GetFirstNoteValue(ExerciseData exerciseData)
	{
		ExerciseEvent firstEventAtOrAfter = exerciseData.FindFirstEventAtOrAfter(TimeSpan.Zero);
		return GetMidiNoteValue(firstEventAtOrAfter, exerciseData.TuningNotes);
	}

	public int GetMedianNoteValue()
	{
		var midiValues = new System.Collections.Generic.List<float>();
		foreach (ExerciseEvent noteEvent in exerciseData.EnumerateEvents())
		{
			int midiValue = GetMidiNoteValue(noteEvent);
			midiValues.Add(midiValue);
		}
		// The cast to int drops any fractional part of the median.
		return (int)ScoreWithAudioAligner.GetMedian(midiValues.ToArray());
	}

	public int GetMidiNoteValue(ExerciseEvent noteEvent)
	{
		return noteEvent.GetSingleNoteMidiValue(openStringValues).Value;
	}

	public static int? GetMidiNoteValue(ExerciseEvent noteEvent, sbyte[] openStringValues)
	{
		if (noteEvent == null)
		{
			return null;
		}
		return noteEvent.GetSingleNoteMidiValue(openStringValues).Value;
	}

	public void FindExtremumMidiValues(out Range<int> numbers)
	{
		sbyte[] tuning = exerciseData.TuningNotes;
		numbers = new Range<int>(128, 0);
		foreach (ExerciseEvent e in exerciseData.EnumerateEvents())
		{
			sbyte midiValue = e.GetSingleNoteMidiValue(tuning).Value;
			// Negative values are skipped, so they never widen the range.
			if (midiValue >= 0)
			{
				numbers.AddToRange(midiValue);
			}
		}
		// If the bounds are inverted here, the out value becomes null, so callers must check for
		// null.
		if (numbers.UpperBound < numbers.LowerBound)
		{
			numbers = null;
		}
	}

	private void OnExerciseDataUpdate(ExerciseData exerciseData)
	{
		this.exerciseData = exerciseData;
		// A null exercise is stored without publishing, and later instance queries then have no
		// data.
		if(exerciseData != null)
		{
			centerNoteChangedSubject.OnNext(GetMedianNoteValue());
		}
	}

}
