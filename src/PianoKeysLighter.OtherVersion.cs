/*
 * Drives an on-screen piano keyboard for the loaded exercise by lighting keys in time with
 * playback and coloring each key with the finger meant to play it. When exercise data arrives, it
 * sizes the visible key range from the notes each hand plays. It then builds one list of
 * finger-to-note hand positions per hand, merges the two lists by starting event index, and starts
 * finger calibration on the first merged position. Each frame, Update reads the playback position
 * and picks which event's hand position to show. It records key timings in a KeyTimingManager,
 * which then sets pressing and highlighting per key. processedColoringChangeId and pressedEventId
 * hold the last applied state, so repeated frames with the same state change nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSP_Calculations;
using Drasaren;
using Drasaren.WelEvaluator;
using UnityEngine;
using Privaren.Utilities;



public class PianoKeysLighter : SingletonBehaviour<PianoKeysLighter>
{
	/// <summary>
	/// Shared logger, also used by the nested KeyTimingManager and by IntervalIsPlayable to report
	/// bad input.
	/// </summary>
	public static readonly YLog Log = new YLog(nameof(PianoKeysLighter), YLog.Level.Info);

	/// <summary>
	/// Keyboard view that receives every range, label, finger, pressing and highlighting change
	/// made here.
	/// </summary>
	public PianoKeysMenuPage pianoKeys;

	/// <summary>Index of the finger coloring change that was last applied to the keys, -1 when none.</summary>
	private int processedColoringChangeId;

	/// <summary>
	/// Stored by RunAfterInitialization and invoked only at the end of Start, so a callback stored
	/// after Start has already run is not invoked here.
	/// </summary>
	private System.Action onInitializeCallback;

	public BigPianoHands bigPianoHands;

	public SmallPianoHands smallPianoHands;

	public PianoFingerSetupCalibration pianoFingerSetupCalibration;

	/// <summary>
	/// Rebuilt by UpdateKeyboardMidiRange for each new key range and stays null until that has run
	/// once with a non-empty song; Update, Recalibrate and CalibrateForMiniGame all use it.
	/// </summary>
	private KeyTimingManager keyTimingManager;

	/// <summary>
	/// Remembers the last triangle that triggered key lighting in the keyboard.
	/// </summary>
	private int pressedEventId = -1;

	/// <summary>
	/// Buffer for the MIDI notes of an event, one per string. Strings without a pitch are set to -1.
	/// </summary>
    private static int[] eventMidiNotes = new int[6] { -1, -1, -1, -1, -1, -1 };

	/// <summary>
	/// One hand position: the events from startingEventIndex to endingEventIndex share the same
	/// finger-to-note map. Fingers 0-4 are the left hand and 5-9 the right hand, and -1 marks a
	/// finger with no note.
	/// </summary>
	private class FingerColoringItem : IComparable<FingerColoringItem>
	{
		public int startingEventIndex;
		public int endingEventIndex;
		public int[] midiNotesPerFingers = { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };

		public FingerColoringItem (int startIndex)
		{
			this.startingEventIndex = startIndex;
			this.endingEventIndex = startIndex;
		}

		/// <summary>
		/// Orders items by start index only, which is what List.BinarySearch in
		/// FindCurrentColoringIndex relies on; the lists are built in increasing start order.
		/// </summary>
		public int CompareTo (FingerColoringItem other)
		{
			return startingEventIndex.CompareTo(other.startingEventIndex);
		}

		public override string ToString ()
		{
			// ReSharper disable once StringLiteralTypo
			string str = "Start index "+startingEventIndex+", end index "+endingEventIndex;
			str += ", notes: ";
			str += "[" + String.Join(", ", Array.ConvertAll(midiNotesPerFingers, x => x.ToString())) + "] ";
			return str;
		}
	}
	/// <summary>
	/// Reusable search key whose start index is overwritten on every FindCurrentColoringIndex call,
	/// so no new item is created per lookup.
	/// </summary>
	private static FingerColoringItem coloringEventComparisonItem = new FingerColoringItem(0);

	/// <summary>
	/// Merged left and right positions sorted by start index; CreateFingerColoringScheme replaces
	/// it whenever the exercise changes.
	/// </summary>
	private List<FingerColoringItem> fingerColorChanges = new List<FingerColoringItem> ();

	private void Awake()
	{
		RegisterSingleton();
	}

	/// <summary>
	/// If exercise data is already loaded when Start runs, it is processed here, because the
	/// subscription below only catches later loads.
	/// </summary>
	private void Start ()
	{
		ResetCachedIndices ();
		if (MainGameplayController.Instance != null && MainGameplayController.Instance.SongData != null && MainGameplayController.Instance.LoadedExerciseData != null) {
			HandleExerciseDefinitionChanged (MainGameplayController.Instance.SongData, MainGameplayController.Instance.LoadedExerciseData);
		}

		Messaging.on (Messaging.Message.ExerciseEvaluationReset, HandleExerciseEvaluationReset);
		MainGameplayController.OnExerciseDataLoaded += HandleExerciseDefinitionChanged;

		if (onInitializeCallback != null) {
			onInitializeCallback();
		}
	}

	/// <summary>
	/// Removes the same two handlers that Start added, so a destroyed instance receives no further
	/// load or reset messages.
	/// </summary>
	private void OnDestroy ()
	{
		Messaging.off (Messaging.Message.ExerciseEvaluationReset, HandleExerciseEvaluationReset);
		MainGameplayController.OnExerciseDataLoaded -= HandleExerciseDefinitionChanged;

		UnregisterSingleton();
	}

	/// <summary>
	/// Compared by reference to decide whether a newly loaded exercise belongs to a different song.
	/// </summary>
	private SongData lastUsedSongData;

	/// <summary>
	/// The order matters: the key range (and a fresh KeyTimingManager) comes first, then naming,
	/// then the coloring scheme, and calibration comes last because it reads the first scheme.
	/// Calibration and the small-hands flag apply only when the song object changed; another
	/// exercise of the same song just rebuilds range, naming and coloring.
	/// </summary>
	private void HandleExerciseDefinitionChanged (SongData newSongData, ExerciseData newExerciseData)
	{
		bool needsCalibration = newSongData != lastUsedSongData;
		lastUsedSongData = newSongData;
		UpdateKeyboardMidiRange (needsCalibration);
		pianoKeys.SetKeyNaming (GetKeyNaming (newExerciseData));
		CreateFingerColoringScheme ();
		if (needsCalibration) {
            SetupFingerCalibration();
        }
	}

    /// <summary>
    /// Reads the key signature of the first measure of the exercise track. For example, fifths of
    /// -3 (three flats) gives FlatsAndSharps, and 0 or more gives SharpsAndFlats. A score that is
    /// not a MusicScore.Score, or a track id at or past the part count, keeps the default.
    /// </summary>
    private static PianoKey.KeyNaming GetKeyNaming(ExerciseData exerciseData)
    {
        PianoKey.KeyNaming returnValue = PianoKey.KeyNaming.SharpsAndFlats;
        MusicScore.Score score = exerciseData.Score as MusicScore.Score;
        if (score != null
            && score.Parts != null
            && exerciseData.ExerciseTrackId < score.Parts.Count)
        {
            int fifths = score.Parts[exerciseData.ExerciseTrackId].Measures[0].Attributes.Key.Fifths;
            returnValue = fifths >= 0 ? PianoKey.KeyNaming.SharpsAndFlats : PianoKey.KeyNaming.FlatsAndSharps;
        }
        return returnValue;
    }

    private const int FingerCount = 5;

    private enum HandDescriptor
    {
        Left,
        Right
    }

    /// <summary>
    /// Does nothing when no coloring scheme exists. Otherwise it shows the first hand position on
    /// the keys. The small calibration runs outside the gameplay game, or when forced, with only
    /// the assigned notes of that position (entries of -1 are dropped). In the gameplay game, the
    /// forced path shows the small hands again with a cross-fade, and the unforced path shows the
    /// hands without forcing.
    /// </summary>
    private void SetupFingerCalibration(bool runningInitialization = true, bool forceSmallCalibration = false)
	{
		if (fingerColorChanges.Count == 0) {
			return;
		}
		FingerColoringItem firstScheme = fingerColorChanges [0];
		// The merged list always starts at event 0 because each hand list begins with an item at
		// 0, so this applies the first position.
		UpdateFingerColoring (0);
		if (!MiniGameMain.GameplayGame || forceSmallCalibration) {
			var midiNotes = firstScheme.midiNotesPerFingers
			                           .Where (midi => midi >= 0)
			                           .ToList ();
			pianoFingerSetupCalibration.StartCalibrationForMidiNotes (midiNotes, runningInitialization);
		}
		if (MiniGameMain.GameplayGame) {
			if (forceSmallCalibration) {
				bigPianoHands.ShowHands (forceShow : true, forceSmallHands : true, useCrossFade : true);
				bigPianoHands.ShowHandsAgain ();
			} else {
				bigPianoHands.ShowHands (forceShow : false, forceSmallHands : false, useCrossFade : true);
			}
		}
	}

	/// <summary>
	/// Sets every key visually unpressed before rerunning calibration, with runningInitialization
	/// false.
	/// </summary>
	public void Recalibrate() {
		bigPianoHands.ShowHandsAgain ();
		keyTimingManager.SetInactiveForAll (pianoKeys, false);
		SetupFingerCalibration (runningInitialization : false, forceSmallCalibration : false);
	}

	public void RunAfterInitialization (System.Action callback)
	{
		this.onInitializeCallback = callback;
	}

	/// <summary>
	/// Same as Recalibrate but forces the small calibration and passes runningInitialization true,
	/// so it also runs inside the gameplay game.
	/// </summary>
	public void CalibrateForMiniGame()
	{
		bigPianoHands.ShowHandsAgain ();
		keyTimingManager.SetInactiveForAll (pianoKeys, false);
		SetupFingerCalibration (runningInitialization : true, forceSmallCalibration : true);
	}

	/// <summary>
	/// Clearing the cached coloring index makes the next Update reapply the finger colors even if
	/// the same position is still current.
	/// </summary>
	private void HandleExerciseEvaluationReset(UnityEngine.Object obj, string sender)
	{
		ResetCachedIndices ();
	}

	/// <summary>
	/// A release always clears the highlight whatever correct says; the calibration flag is passed
	/// through to the keyboard.
	/// </summary>
	public void HighlightKeyPressed (int midiNote, bool pressed, bool correct = true)
	{
		bool calibrating = PianoFingerSetupCalibration.InPianoFingerCalibration;
		if (pressed) {
			if (correct) {
				pianoKeys.SetHighlighting (midiNote, PianoKey.HighlightType.Correct, calibrating);
			} else {
				pianoKeys.SetHighlighting (midiNote, PianoKey.HighlightType.Incorrect, calibrating);
			}
		} else {
			pianoKeys.SetHighlighting (midiNote, PianoKey.HighlightType.None, calibrating);
		}
	}

	/// <summary>
	/// Walks every event and assigns each note of this hand to the finger given for its string. A
	/// note stays in the current position unless its finger already holds a different note, another
	/// finger already holds that note, or the note does not fit the placed fingers. In any of those
	/// cases it goes into a new position that starts at this event. For example, right thumb 60 at
	/// event 0 and then thumb 67 at event 2 opens a new item starting at 2.
	/// </summary>
	private List<FingerColoringItem> CreateFingerColoringSchemeForHand (
		ExerciseSong song, HandDescriptor handDescriptor)
	{
		var schemeList = new List<FingerColoringItem> ();

		int eventCount = song.GetExerciseEventCount ();

		var currentScheme = new FingerColoringItem (0);
		schemeList.Add (currentScheme);
		
		FingerColoringItem nextScheme = null;

		// Open-string MIDI notes from the evaluator; FretsToMIDINotes adds fret numbers to these
		// to fill eventMidiNotes.
		sbyte[] tuningInMidiNotes = song.GetWelEvaluator().GetOpenStringMidiNotes();

		var midiNotesPerFingersMap = new int[10];

		// Index of the last event in which each finger played a note, -1 when the finger hasn't played yet.
		var lastPlayedEventPerFinger =  new int[] {-1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };

		for (int eventIndex = 0; eventIndex < eventCount; ++eventIndex) {
			ExerciseEvent exerciseEvent = song [eventIndex];
			var fingers = exerciseEvent.Fingers;
			// Fills the shared static buffer, so the finger array is indexed by the same string
			// index as eventMidiNotes below.
			FretsAndActions.FretsToMIDINotes (exerciseEvent, tuningInMidiNotes, eventMidiNotes);
			int midiCount = fingers.Length;
			Array.Clear(midiNotesPerFingersMap, 0, 10);
			for (int midiIndex = 0; midiIndex < midiCount; midiIndex++) {
				int midiNote = eventMidiNotes [midiIndex];
				sbyte finger = fingers [midiIndex];

				// Strings without a pitch (-1) and finger values outside 0-9 are ignored.
				if (!IsValidMidiNote (midiNote) || !IsValidFingerIndex(finger)) {
					continue;
				}
				midiNotesPerFingersMap[finger] = midiNote;

				if (GetHandForFingerIndex (finger) != handDescriptor) {
					continue;
				}

				// A note already held by another finger of the current position cannot be given to
				// a second finger without starting a new position.
				bool alreadyHasBeenReserved = IsMidiNoteAlreadyReservedForOtherFingers (currentScheme.midiNotesPerFingers, midiNote, finger);

				int currentlyInMidi = currentScheme.midiNotesPerFingers [finger];
				bool needsControlledTransition = IsValidMidiNote (currentlyInMidi) && (currentlyInMidi != midiNote);
				
				bool playedIsFeasible = PlayingAnotherNoteIsFeasible (currentScheme.midiNotesPerFingers, finger, midiNote);

				// The first conflicting note of an event creates the next position starting at
				// this event, and later conflicting notes of the same event join that item.
				if (needsControlledTransition || alreadyHasBeenReserved || !playedIsFeasible) {
					if (nextScheme == null) {
						nextScheme = new FingerColoringItem (eventIndex);
					}
					nextScheme.midiNotesPerFingers [finger] = midiNote;
				} else {
					currentScheme.midiNotesPerFingers [finger] = midiNote;
				}
				// The current position's end advances for every note of this hand, including notes
				// moved to the next position, so the old item ends on the event where the new one
				// starts.
				currentScheme.endingEventIndex = eventIndex;
				lastPlayedEventPerFinger [finger] = eventIndex;
			}


			// Fingers with no note in the new position may inherit the note they hold in the
			// current one, so a hand move keeps the fingers that stay put colored.
			if (nextScheme != null) {
				for (var finger = 0; finger < 10; finger++) {
					if (IsValidMidiNote (nextScheme.midiNotesPerFingers [finger]))
						continue;

					int lastPlayedEvent = lastPlayedEventPerFinger [finger];

					// A finger that has been silent for a long time is not carried over
					if (song.IsValidEventIndex (lastPlayedEvent)) {
						TimeSpan silence = song [eventIndex].Time.Start - song [lastPlayedEvent].Time.End;
						if (silence > TimeSpan.FromSeconds (5)) {
							continue;
						}
					}

					// Carry the current position over only when it fits the new hand position
					if (lastPlayedEvent != eventIndex &&
					     !PlayingAnotherNoteIsFeasible (nextScheme.midiNotesPerFingers, finger, 
					                                    currentScheme.midiNotesPerFingers [finger], false)) {
						continue;
					}
					nextScheme.midiNotesPerFingers [finger] = currentScheme.midiNotesPerFingers [finger];
				}
				// Once an event has opened a new position, later events compare against it.
				currentScheme = nextScheme;
				schemeList.Add (currentScheme);
				nextScheme = null;
			}
		}
		return schemeList;
	}

	/// <summary>
	/// Returns false for an invalid note (-1), so empty slots never count as reserved.
	/// </summary>
	private static bool IsMidiNoteAlreadyReservedForOtherFingers (
		IList<int> midiNotesPerFingers, int midiNote, int fingerForCurrentMidiNote)
	{
		if (IsValidMidiNote (midiNote)) {
			for (int finger = 0; finger < midiNotesPerFingers.Count; finger++) {
				bool differentFinger = finger != fingerForCurrentMidiNote;
				if (differentFinger && midiNotesPerFingers [finger] == midiNote) {
					return true;
				}
			}
		}
		return false;
	}

	/// <returns><c>true</c>, if note to play is feasible for the specified finger <c>false</c> otherwise.</returns>
    /// <param name="adjacentWideInterval">
    /// if true, a note right beside thumb can be played without finger change.
    /// </param>
    private static bool PlayingAnotherNoteIsFeasible (
		IList<int> midiNotesPerFingers, int fingerIndex, int nextMidiNote, bool adjacentWideInterval = true)
	{
		// Trivial case first
		if (!IsValidMidiNote (nextMidiNote)) {
			return true;
		}

		// If the finger already has a position, only that same note is feasible
		if (IsValidMidiNote (midiNotesPerFingers [fingerIndex])) {
			return midiNotesPerFingers [fingerIndex] == nextMidiNote;
		}

		// If any other finger has the note, that's a special case: we do not consider this
		// to be a possible early transition.
		for (int finger = 0; finger < midiNotesPerFingers.Count; finger++) {
			if (finger != fingerIndex && midiNotesPerFingers [finger] == nextMidiNote) {
				return false;
			}
		}

		// Now we only consider the midi code semitone distance with the other fingers' pitches
		int midiNoteBase = PianoScoreEventDescription.switchPianoKeyEncoding(nextMidiNote, false);

		int direction;
		int beforeIndex, afterIndexEnd;
		// The finger index picks the hand, which limits both loops to that hand's five slots.
		// Left-hand distances are negated, so IntervalIsPlayable sees both hands with the same
		// sign convention.
		if (fingerIndex < FingerCount) //left hand
		{
			// We always search in decreasing order
			direction = -1;
			beforeIndex = 0;
			afterIndexEnd = FingerCount;
		} else { //right hand
			// We always search in increasing order
			direction = 1;
			beforeIndex = FingerCount;
			afterIndexEnd = FingerCount * 2;
		}

		// Parse pitches on the fingers *before* our current finger
		for (int finger = fingerIndex - 1; finger >= beforeIndex; finger--) {
			if (IsValidMidiNote (midiNotesPerFingers [finger])) {
			    int fingerMidi = PianoScoreEventDescription.switchPianoKeyEncoding(midiNotesPerFingers [finger], false);
			    // Distance is the other finger's converted note minus the candidate's converted
			    // note, times direction.
			    int midiDiff = (fingerMidi - midiNoteBase)*direction;

			    bool intervalIsPlayable = IntervalIsPlayable(fingerIndex, finger, midiDiff, adjacentWideInterval);
                if (!intervalIsPlayable)
                {
                    return false;
                }
			}
		}

		//Parse pitches on the fingers *after* our current finger
		for (int finger = fingerIndex + 1; finger < afterIndexEnd; finger++) {
			if (IsValidMidiNote (midiNotesPerFingers [finger])) {
				int otherFingerMidi = PianoScoreEventDescription.switchPianoKeyEncoding(midiNotesPerFingers [finger], false);
				int midiDiff = (otherFingerMidi - midiNoteBase) * direction; //normalize the distance

                bool intervalIsPlayable = IntervalIsPlayable(fingerIndex, finger, midiDiff, adjacentWideInterval);
                if (!intervalIsPlayable)
                {
                    return false;
                }
            }
		}

		return true;
	}

    /// <summary>
    /// Fingers are compared within one hand after reduction modulo 5, with the lower finger first
    /// and the distance negated on swap. The upper bound is 4 semitones per finger step, plus 2
    /// when the thumb slot 0 is involved. The lower bound is the finger step minus 2, or minus 1 in
    /// strict mode, floored at 0. For example, fingers 0 and 4 allow distances 2 to 18 (3 to 18
    /// strict), and fingers 2 and 3 allow 1 to 4.
    /// </summary>
    public static bool IntervalIsPlayable(int firstFinger, int secondFinger, int intervalDiff,
        bool adjacentWideInterval = true)
    {
        // Integer division by 5 gives the hand, so fingers 4 and 5 are reported as different
        // hands.
        if(firstFinger/FingerCount != secondFinger/FingerCount)
        {
            Log.Error("Interval testing between left and right hands.");
            return false;
        }

        // The same finger is only playable at distance 0, and two different fingers are never
        // playable on the same note.
        if (firstFinger == secondFinger || intervalDiff == 0)
        {
            return firstFinger == secondFinger && intervalDiff == 0;
        }

        firstFinger %= FingerCount;
        secondFinger %= FingerCount;

        if (firstFinger > secondFinger)
        {
            int tmp = firstFinger;
            firstFinger = secondFinger;
            secondFinger = tmp;
            intervalDiff = -intervalDiff;
        }

        // For example, fingers 7 and 5 at distance 3 become fingers 0 and 2 at distance -3, which
        // is refused. Only fingers 0 and 1 crossing by 1 or 2 semitones pass, and only in the wide
        // mode.
        if(intervalDiff < 0)
        {
            // case when the second finger plays a note right beside the thumb, on its other side
            return adjacentWideInterval
                   && firstFinger == 0 && secondFinger == 1
                   && intervalDiff >= -2;
        }

        int maxIntervalDiff = (secondFinger - firstFinger) * 4;
        if (firstFinger == 0)
        {
            maxIntervalDiff += 2;
        }

        if (intervalDiff > maxIntervalDiff)
        {
            return false;
        }

        int minIntervalDiff = Math.Max(0, secondFinger - firstFinger - (adjacentWideInterval ? 2 : 1));
        return intervalDiff >= minIntervalDiff;
    }

	/// <summary>
	/// Takes the last item starting at or before the event. If that item ended before the event,
	/// because the hand was idle, it takes the following item instead, or null when none follows.
	/// </summary>
	private FingerColoringItem GetApplicableFingerColoringForJointEvent (
			List<FingerColoringItem> list, int eventIndex)
	{
		int fingerColoringIndexLeft = FindCurrentColoringIndex (list, eventIndex);
		FingerColoringItem applicableColoring = list [fingerColoringIndexLeft];

		// This could be the last scheme for this event if for, let's say, the left hand. Security:
		if(applicableColoring.endingEventIndex < eventIndex)
		{
			fingerColoringIndexLeft++;
			if (fingerColoringIndexLeft < list.Count) {
				applicableColoring = list [fingerColoringIndexLeft];
			}
			else
			{
				applicableColoring = null;
			}
		}
		return applicableColoring;
	}

	/// <summary>
	/// Builds one item per distinct start index from either hand. Left fingers 0-4 come from the
	/// left list's applicable item and right fingers 5-9 from the right list's. For example, left
	/// starts {0, 8} and right starts {0, 5} give merged items at 0, 5 and 8, and the item at 5
	/// combines the left item from 0 with the right item from 5.
	/// </summary>
	private List<FingerColoringItem> JoinFingerColoringPitches (
			List<FingerColoringItem> left, List<FingerColoringItem> right)
	{
		List<int> startingIndices = new HashSet<int>(left.Concat(right)
		                           .Select(item => item.startingEventIndex))
		                           .ToList();

		startingIndices.Sort ();

		// An empty hand list counts as ending at event 0.
		int endIndexLeft = left.Count > 0 ? left.Last().endingEventIndex : 0;
		int endIndexRight = right.Count > 0 ? right.Last().endingEventIndex : 0;

		var returnValue = new List<FingerColoringItem>();
		for (int i = 0; i < startingIndices.Count; i++) {
			int startIndex = startingIndices[i];
			var coloringItem = new FingerColoringItem (startIndex);

			if (i < startingIndices.Count - 1) {
				// End coloring here when new one is about to start
				coloringItem.endingEventIndex = startingIndices [i + 1];
			} else {
				// Otherwise end at the last event of the hand that ends later
				coloringItem.endingEventIndex = Math.Max (endIndexLeft, endIndexRight);
			}

			FingerColoringItem lcoloring = GetApplicableFingerColoringForJointEvent (left, startIndex);
			if (lcoloring != null) {
				Array.Copy (lcoloring.midiNotesPerFingers, coloringItem.midiNotesPerFingers, FingerCount);
			}

			FingerColoringItem rcoloring = GetApplicableFingerColoringForJointEvent (right, startIndex);
			if (rcoloring != null) {
				Array.Copy (rcoloring.midiNotesPerFingers, FingerCount, coloringItem.midiNotesPerFingers, FingerCount, FingerCount);
			}

			returnValue.Add (coloringItem);
		}
		return returnValue;
	}

	/// <summary>
	/// With no current song the scheme stays empty, which makes SetupFingerCalibration return
	/// early. After rebuilding, the key visuals and the cached index are cleared so the next
	/// UpdateFingerColoring applies the new colors.
	/// </summary>
	private void CreateFingerColoringScheme ()
	{
		fingerColorChanges.Clear ();

		ExerciseSong song = LanleTor.Instance.GetCurrentSong();
		if (song == null) {
			return;
		}
		List<FingerColoringItem> coloringListLeft =
			CreateFingerColoringSchemeForHand (song, HandDescriptor.Left);
		List<FingerColoringItem> coloringListRight =
			CreateFingerColoringSchemeForHand (song, HandDescriptor.Right);

		fingerColorChanges = JoinFingerColoringPitches (coloringListLeft, coloringListRight);

		pianoKeys.ResetAllKeys ();

		ResetCachedIndices ();
	}

	private void ResetCachedIndices()
	{
		processedColoringChangeId = -1;
	}

	private static bool IsRightHandFinger(int finger)
	{
		return finger >= FingerCount;
	}

	private static HandDescriptor GetHandForFingerIndex (int finger)
	{
		return finger < FingerCount ? HandDescriptor.Left : HandDescriptor.Right;
	}

	/// <summary>
	/// -1 is the empty marker throughout, so any non-negative value counts as a note.
	/// </summary>
	private static bool IsValidMidiNote (int value)
	{
		return value >= 0;
	}

	private static bool IsValidFingerIndex (int value)
	{
		return value >= 0 && value < FingerCount*2; // left & right hands: 10 fingers
	}

	/// <summary> Gets the ranges of MIDI notes played during an exercise by each hand.</summary>
	/// <param name="exercise">An exercise</param>
	/// <param name="lowerNoteRange">The MIDI note range for left hand, null if the hand plays no notes</param>
	/// <param name="upperNoteRange">The MIDI note range for right hand, null if the hand plays no notes</param>
	public static void GetCurrentExerciseEventsMidiNoteRanges(
		ExerciseData exercise,
		out MinMaxRange<int> lowerNoteRange,
		out MinMaxRange<int> upperNoteRange)
	{
		var tuningMidiNotes = exercise.TuningNotes;

		lowerNoteRange = new MinMaxRange<int>(128, 0);
		upperNoteRange = new MinMaxRange<int>(128, 0);

		foreach(var exerciseEvent in exercise.EnumerateEvents()) {
			FretsAndActions.FretsToMIDINotes(exerciseEvent, tuningMidiNotes, eventMidiNotes);
			for (int midiId = 0; midiId < eventMidiNotes.Length; midiId++) {
				int midiNote = eventMidiNotes[midiId];
				if (midiNote < 0) {
					continue;
				}
				var FingerIds = exerciseEvent.Fingers;
				sbyte fingerId = FingerIds[midiId];
				if (IsRightHandFinger(fingerId)) {
					upperNoteRange.AddToRange(midiNote);
				} else {
					lowerNoteRange.AddToRange(midiNote);
				}
			}
		}

		if (lowerNoteRange.UpperBound < lowerNoteRange.LowerBound) {
			lowerNoteRange = null;
		}
		if (upperNoteRange.UpperBound < upperNoteRange.LowerBound) {
			upperNoteRange = null;
		}
	}

	/// <summary>
	/// For example, left 48-55 and right 60-67 combine to 48-67, widen symmetrically around 60 to
	/// 48-72 (24 semitones, no padding needed), and end as 46-74. Right hand 60-64 alone becomes
	/// 56-64, is padded by 8 on each side to 48-72, and also ends as 46-74. forceSmallHands is
	/// passed on to bigPianoHands.
	/// </summary>
	private void UpdateKeyboardMidiRange(bool forceSmallHands)
	{
		ExerciseSong song = LanleTor.Instance.GetCurrentSong();
		if (song == null) {
			return;
		}
		int eventCount = song.GetExerciseEventCount ();
		if (eventCount == 0) {
			pianoKeys.ResetAllKeys ();
			return;
		}

		MinMaxRange<int> lowerNoteRange;
		MinMaxRange<int> upperNoteRange;
		GetCurrentExerciseEventsMidiNoteRanges(SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseData,
			out lowerNoteRange, out upperNoteRange);

		var combinedRange = new MinMaxRange<int>(128, 0);
		if(lowerNoteRange != null) {
			combinedRange.AddToRange(lowerNoteRange.LowerBound);
			combinedRange.AddToRange(lowerNoteRange.UpperBound);
		}
		if (upperNoteRange != null) {
			combinedRange.AddToRange(upperNoteRange.LowerBound);
			combinedRange.AddToRange(upperNoteRange.UpperBound);
		}

		int lowestKeyMidi = combinedRange.LowerBound;
		int highestKeyMidi = combinedRange.UpperBound;

		// IF desired, always show a symmetrical range with the middle note (60=C) in the middle
		bool forceTwoOctaveSymmetricalRange = true;
		if (forceTwoOctaveSymmetricalRange)
		{
			const int MiddleC = 60;
			int gap = Mathf.Max(Mathf.Abs(lowestKeyMidi - MiddleC), Mathf.Abs(highestKeyMidi - MiddleC));
			lowestKeyMidi = MiddleC - gap;
			highestKeyMidi = MiddleC + gap;
		}

		// The range in the interval of notes.
		// Note: The last note of the interval doesn't really matter, but take it into account to keep code understandable
		int rangeSize = highestKeyMidi - lowestKeyMidi;

		// Just some padding now: keyboard will be at minimum 2 octaves long
		int minKeyboardRangeSize = 12 * 2;
		// Padding is rounded up per side, so an odd shortfall of 9 gives 5 on each side and a
		// 34-semitone range.
		int missingNotes = minKeyboardRangeSize - rangeSize;
		if (missingNotes > 0)
		{
			int pad = Mathf.CeilToInt(missingNotes * 0.5f);
			highestKeyMidi += pad;
			lowestKeyMidi -= pad;
		}

		// Always show two notes extra at each side of the range
		highestKeyMidi += 2;
		lowestKeyMidi -= 2;

		// Setup the range
		pianoKeys.ShowMidiNoteRange(lowestKeyMidi, highestKeyMidi);
		pianoKeys.ResetRangeLabels();
		// A new manager drops all pending key timings and covers exactly the displayed keys.
		keyTimingManager = new KeyTimingManager(lowestKeyMidi, highestKeyMidi);

		bool anyLeftHand = lowerNoteRange != null;
		bool anyRightHand = upperNoteRange != null;

		if (anyRightHand) {
			pianoKeys.ShowNoteRangeLabel(upperNoteRange.LowerBound, upperNoteRange.UpperBound, "RIGHT HAND");
		}
		if (anyLeftHand) {
			pianoKeys.ShowNoteRangeLabel(lowerNoteRange.LowerBound, lowerNoteRange.UpperBound, "LEFT HAND");
		}
		
		smallPianoHands.ShowHands(anyLeftHand, anyRightHand);
		bigPianoHands.ShowHands(anyLeftHand, anyRightHand, forceSmallHands);
	}

	/// <summary>
	/// Runs every frame, but does nothing while finger calibration is active or no song is loaded.
	/// </summary>
	private void Update()
	{

        ExerciseSong song = LanleTor.Instance.GetCurrentSong();

        if (song == null)
        {
            return;
        }
     
        if (PianoFingerSetupCalibration.InPianoFingerCalibration)
        {
            return;
        }

        TimeSpan pbTime = LanleTor.Instance.GetPlayback().CurrentPlaybackPositionInAir;

	    int lastStartedEventId = song.GetLastStartedEventIndex();
		int lastEndedEventId = song.GetLastEndedEventIndex();
		int nextStartId = song.GetNextStartingEventIndex();

		// Keys whose recorded timing contains the playback time; used below to decide whether the
		// hand position may move on early.
		int currentlyBeingPlayed = keyTimingManager.GetPressedCount(pbTime);

		TimeSpan timeToNextEvent;
		if (song.IsValidEventIndex (nextStartId)) {
			timeToNextEvent = song [nextStartId].Time.Start - pbTime;
		} else {
			timeToNextEvent = TimeSpan.MaxValue;
		}

		bool noteIsAlive = (lastStartedEventId == lastEndedEventId);

		// Decide whether we will use finger position for event of id `lastStarted...` or `nextStart...`
		int coloringToUseIndex = lastStartedEventId;
		// Uses the next event's position when no event has started, when the next event starts
		// within 50 ms, or when the last started and last ended indices are equal and no key is
		// within its pressed timing. Otherwise it uses the last started event's position.
		if(coloringToUseIndex < 0 // No event has started
		   || timeToNextEvent < TimeSpan.FromMilliseconds (50) // right before a new event: transit early
		   || (noteIsAlive && currentlyBeingPlayed == 0)) // no other pitches on the hand; group note release and repress: no visible change
		{
			coloringToUseIndex = nextStartId;
		}
		UpdateFingerColoring(coloringToUseIndex);

		// Key timings are added only when this id changes, so each event's notes are registered
		// once rather than every frame.
		var keyPressedId = lastStartedEventId;
		if (noteIsAlive) {
			keyPressedId = -1;
		}

		if (keyPressedId != pressedEventId) {
			pressedEventId = keyPressedId;
			if (song.IsValidEventIndex(keyPressedId))
			{
				ExerciseEvent activeEvent = song[keyPressedId];
				var tuningInMidis = song.GetWelEvaluator().GetOpenStringMidiNotes();

				for (int fretId = 0; fretId < activeEvent.Frets.Length; ++fretId)
				{
					if (!FretsAndActions.StringHasPitch(activeEvent, fretId)) {
						continue;
					}
					// Each pitched string lights its key from the event start for 85% of that
					// string's note duration, replacing any earlier timing for that key.
					keyTimingManager.AddOrCompleteWithEventTiming(
						FretsAndActions.GetMidiOnString (activeEvent, tuningInMidis, fretId),
						activeEvent.Time.Start,
						activeEvent.DurationsPerNote[fretId].ScaleBy(0.85f));
				}
			}
		}

		// Refreshes every active key from its timing, including keys whose timing has ended, which
		// are set back to unpressed.
		keyTimingManager.UpdateKeys(pianoKeys, pbTime);
	}

	/// <summary>
	/// An exact start match returns its index. Otherwise the complement of the result is the
	/// insertion point, and one less is the last item starting before the event. For example,
	/// starts [0, 5, 8] and event 6 give insertion point 2 and index 1. An event before the first
	/// start gives -1.
	/// </summary>
	private int FindCurrentColoringIndex (List<FingerColoringItem> list, int eventId)
	{
		coloringEventComparisonItem.startingEventIndex = eventId;
		int index = list.BinarySearch (coloringEventComparisonItem);
		if (index < 0) {
			index = ~index-1;
		}
		return index;
	}

	/// <summary>
	/// Colors are redrawn only when the position index changes. An out-of-range index is recorded
	/// without redrawing, so the previous colors stay on the keys.
	/// </summary>
	private void UpdateFingerColoring(int eventId)
	{
		var listIndex = FindCurrentColoringIndex (fingerColorChanges, eventId);
		if (listIndex != processedColoringChangeId) {
			if (listIndex >= 0 && listIndex < fingerColorChanges.Count) {
				ApplyFingerColoring (fingerColorChanges [listIndex].midiNotesPerFingers);
			}
			processedColoringChangeId = listIndex;
		}
	}

	/// <summary>
	/// Clears all colors first, so fingers without a note leave no stale color behind; the finger
	/// index 0-9 is passed as is.
	/// </summary>
	private void ApplyFingerColoring (int[] midiCodes)
	{
		pianoKeys.ResetAllColors ();
		int fingerCount = midiCodes.Length;
		for (int finger = 0; finger < fingerCount; finger++) {
			int midi = midiCodes [finger];
			if (!IsValidMidiNote (midi)) {
				continue;
			}
			pianoKeys.AssignFinger (midi, finger);
		}
	}

	/// <summary>
	/// Holds, per displayed key (indexed from the lowest note), a time range and an active flag. A
	/// key is active from the moment a timing is set until SetInactive or ClearAll. Only active
	/// keys are touched by UpdateKeys and counted by GetPressedCount.
	/// </summary>
	public class KeyTimingManager
	{
		private int lowestMidiNote;
		private int highestMidiNote;
		private readonly TimeRange[] keyTimings;
		private readonly bool[] activeKeys;

		public KeyTimingManager (int lowestMidiNote, int highestMidiNote)
		{
			this.lowestMidiNote = lowestMidiNote;
			this.highestMidiNote = highestMidiNote;
			int keyCount = highestMidiNote - lowestMidiNote + 1;
			keyTimings = new TimeRange[keyCount];
			activeKeys = new bool[keyCount];
		}

		/// <summary>
		/// For example, with lowest note 46, MIDI 60 maps to index 14. Notes outside the range log
		/// an error and give -1.
		/// </summary>
		private int GetKeyIndex (int midiNote)
		{
			if (midiNote < lowestMidiNote) {
				PianoKeysLighter.Log.Error ("Key time manager MIDI underindexing.");
				return -1;
			}
			if (midiNote > highestMidiNote) {
				PianoKeysLighter.Log.Error ("Key time manager MIDI overindexing.");
				return -1;
			}
			return midiNote - lowestMidiNote;
		}

		/// <summary>
		/// Replaces any earlier timing for the key and marks it active.
		/// </summary>
		public void SetEventTiming (int midiNote, TimeSpan start, TimeSpan end)
		{
			int index = GetKeyIndex (midiNote);
			keyTimings [index] = TimeRange.FromStartAndEnd (start, end);
			activeKeys [index] = true;
		}

		public void AddOrCompleteWithEventTiming (int midiNote, TimeSpan start, TimeSpan duration)
		{
			int index = GetKeyIndex (midiNote);
			keyTimings [index] = TimeRange.FromStartAndDuration (start, duration);
			activeKeys [index] = true;
		}

		public void SetInactive (int midiNote)
		{
			int index = GetKeyIndex (midiNote);
			activeKeys [index] = false;
		}

		/// <summary>
		/// Deactivates every key but leaves the stored time ranges in place.
		/// </summary>
		public void ClearAll ()
		{
			Array.Clear (activeKeys, 0, activeKeys.Length);
		}

		/// <summary>
		/// Pressed means the playback time lies inside the key's range. Inactive keys keep whatever
		/// visual state they already have.
		/// </summary>
		public void UpdateKey (PianoKeysMenuPage keys, TimeSpan time, int midiNote)
		{
			int index = GetKeyIndex (midiNote);
			if (!activeKeys [index]) {
				return;
			}
			bool pressed = Range.Contains<TimeRange, TimeSpan> (keyTimings [index], time);
			keys.SetPressing (midiNote, pressed);
			if (pressed) {
				keys.SetHighlighting (midiNote, PianoKey.HighlightType.Correct, false);
			} else {
				keys.SetHighlighting (midiNote, PianoKey.HighlightType.None, false);
			}
		}

		public void SetKeyPressed (PianoKeysMenuPage keys, bool pressed, int midiNote)
		{
			keys.SetPressing (midiNote, pressed);
			if (pressed) {
				keys.SetHighlighting (midiNote, PianoKey.HighlightType.Correct, false);
			} else {
				keys.SetHighlighting (midiNote, PianoKey.HighlightType.None, false);
			}
		}

		public void UpdateKeys (PianoKeysMenuPage keys, TimeSpan time)
		{
			for (int midiNote = lowestMidiNote; midiNote <= highestMidiNote; midiNote++) {
				UpdateKey (keys, time, midiNote);
			}
		}

		/// <summary>
		/// Changes only the key visuals: active flags and timings stay as they are, so active keys
		/// return to timing-driven state on the next UpdateKeys.
		/// </summary>
		public void SetInactiveForAll (PianoKeysMenuPage keys, bool pressed)
		{
			for (int midiNote = lowestMidiNote; midiNote <= highestMidiNote; midiNote++) {
				SetKeyPressed (keys, pressed, midiNote);
			}
		}

		/// <summary>
		/// Counts active keys whose range contains the time; it loops over the arrays directly,
		/// without GetKeyIndex.
		/// </summary>
		public int GetPressedCount (TimeSpan time)
		{
			int count = 0;
			for (int index = 0; index < keyTimings.Length; index++) {
				if (activeKeys [index] && Range.Contains<TimeRange, TimeSpan> (keyTimings [index], time)) {
					count++;
				}
			}
			return count;
		}
	}
}
