/*
 * Lights the on-screen piano keyboard for the current exercise: it fits the visible key range
 * around middle C, picks sharp or flat key names, colors the keys each finger will play, and marks
 * held keys as pressed. When exercise data loads, each hand's events are scanned into coloring
 * changes that split whenever a finger moves to a new note or a note passes to another finger. The
 * two hands' lists are then merged on their start indices into fingerColorChanges. Every frame,
 * Update binary-searches the change covering the current or upcoming event and repaints only when
 * it differs from the last one applied.
 */
using System;
using System.Linq;
using LanleTor;
using UnityEngine;

public class PianoKeysLighter : SingletonBehaviour<PianoKeysLighter>
{
    private const int FingerCount = 5;

    private enum HandType
    {
        Left = 0,
        Right = 1,
    }

    /// <summary>
    /// One span of events with a fixed finger-to-note assignment: slots 0–4 hold left-hand fingers,
    /// 5–9 right-hand fingers, and -1 marks an unused finger. Ordering compares only
    /// startingEventIndex, which List.BinarySearch relies on, so every list searched must be sorted
    /// by start.
    /// </summary>
    private class FingerColoringChange : IComparable<FingerColoringChange>
    {
        public int startingEventIndex;
        /// <summary>
        /// Last event that wrote a note into this change; it stays at the start index if no note
        /// was ever written.
        /// </summary>
        public int endingEventIndex;

        // 5 for each hand
        public int[] midiNotesPerFingers = new int[10] {-1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };

        public FingerColoringChange(int eventStartIndex)
        {
            this.startingEventIndex = eventStartIndex;
            this.endingEventIndex = eventStartIndex;
        }

        public int CompareTo(FingerColoringChange other)
        {
            return startingEventIndex.CompareTo(other.startingEventIndex);
        }

        /// <summary>
        /// Scans only the left-hand slots 0–4 and skips empty ones; e.g. {48, -1, 52, -1, -1} gives
        /// 52, and all -1 gives null.
        /// </summary>
        public int? GetLeftHandHighestMidiNote()
        {
            int? result = null;

            for (int i = 0; i < FingerCount; i++)
            {
                int midiNote = midiNotesPerFingers[i];
                if (! IsValidMidiNote(midiNote))
                {
                    continue;
                }

                if (result != null)
                {
                    if (! (midiNote > result))
                    {
                        continue;
                    }

                    result = midiNote;
                }
                else
                {
                    result = midiNote;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of the left-hand scan over slots 5–9, keeping the smallest valid note, or null if
        /// the right hand has none.
        /// </summary>
        public int? GetRightHandLowestMidiNote()
        {
            int? result = null;

            for (int i = FingerCount; i < FingerCount * 2; i++)
            {
                int midiNote = midiNotesPerFingers[i];
                if (!IsValidMidiNote(midiNote))
                {
                    continue;
                }

                if (result != null)
                {
                    if (!(midiNote < result))
                    {
                        continue;
                    }

                    result = midiNote;
                }
                else
                {
                    result = midiNote;
                }
            }

            return result;
        }
    }

    public PianoKeysUI pianoKeys;

    /// <summary>
    /// List of coloring changes. Events with their fingers before
    /// the item in this list will not be affected by it. Similarly,
    /// events occurring after a coloring change in the list will be
    /// affected unless another coloring change occurs in between.
    /// </summary>
    private System.Collections.Generic.List<FingerColoringChange> fingerColorChanges =
        new System.Collections.Generic.List<FingerColoringChange>();

    // The index of the last coloring change processed
    private int processedColoringChangeId = -1;

    public BigPianoHands bigPianoHands;
    public SmallPianoHands smallPianoHands;
    public PianoFingerSetupCalibration pianoFingerSetupCalibration;

    /// <summary>
    /// Compared by reference, so loading the same Song object again counts as an unchanged song and
    /// skips calibration.
    /// </summary>
    private Song lastUsedSongData;

    /// <summary>
    /// Event index whose keys are currently shown pressed, or -1 when none are.
    /// </summary>
    private int pressedEventId = -1;

    private void Start()
    {
        this.RegisterSingleton();

        // Sets the processed coloring index to -1 so the first Update applies a coloring.
        ResetCachedIndices();

        var mainGc = MainGameplayController.Instance;

        // Data loaded before this component started would not raise the load event for it, so it
        // is handled here directly.
        if (mainGc != null && mainGc.LoadedSongData != null && mainGc.LoadedExerciseData != null)
        {
            this.HandleExerciseDefinitionChanged(mainGc.LoadedSongData, mainGc.LoadedExerciseData);
        }

        GlobalEventSystem.RegisterListener(GlobalEventSystem.GlobalEvent.ExerciseEvaluationReset, this.HandleExerciseEvaluationReset);

        MainGameplayController.OnExerciseDataLoaded += HandleExerciseDefinitionChanged;
    }

    private void OnDestroy()
    {
        this.UnregisterSingleton();

        GlobalEventSystem.UnregisterListener(GlobalEventSystem.GlobalEvent.ExerciseEvaluationReset, this.HandleExerciseEvaluationReset);

        // The event is static, so the handler must be removed or the event would keep calling into
        // this destroyed component.
        MainGameplayController.OnExerciseDataLoaded -= HandleExerciseDefinitionChanged;
    }

    private void HandleExerciseDefinitionChanged(Song songData, ExerciseScoreData exerciseData)
    {
        var songDifferent = songData != lastUsedSongData;
        lastUsedSongData = songData;

        // Runs before the coloring scheme is built and also resets all keys when the song has no
        // events.
        UpdateKeyboardMidiRange(songDifferent);

        pianoKeys.SetKeyNaming(GetKeyNaming(exerciseData));

        // Must come before SetupFingerCalibration, which reads the first entry of the freshly
        // built fingerColorChanges.
        CreateFingerColoringScheme();

        if (songDifferent)
        {
            // New song was played -> enable calibration confirmer to appear near the hands
            SetupFingerCalibration();
        }
    }

    private static PianoKey.NoteNaming GetKeyNaming(ExerciseScoreData exerciseData)
    {
        // Used when the exercise is not an XmlExerciseData or has no MusicXML score.
        PianoKey.NoteNaming keyNaming = PianoKey.NoteNaming.SharpsAndFlats;
        MusicScore.Score musicScore = null;

        // Extract music XML score from the exercise data
        var essExerciseData = exerciseData as XmlExerciseData;

        if (essExerciseData != null)
        {
            musicScore = essExerciseData.MusicXmlScore;
        }

        // From the music XML score get the key that's used
        if (musicScore != null)
        {
            var score = musicScore;

            // Reads only the first key of the first measure of the first part; zero or more fifths
            // (C major included) selects sharps, negative selects flats.
            keyNaming = score.Parts[0].Measures[0].StartKeys[0].Fifths >= 0
                ? PianoKey.NoteNaming.Sharps
                : PianoKey.NoteNaming.Flats;
        }

        return keyNaming;
    }

    private void SetupFingerCalibration(bool confirmColorChanges = true, bool miniGameMode = false)
    {
        // Without any coloring there are no first-event notes to calibrate against.
        if (fingerColorChanges.Count == 0)
        {
            return;
        }

        var firstColoring = fingerColorChanges[0];

        // Calibration runs outside the gameplay mini game, or when the mini game explicitly asks
        // for it.
        if (!MiniGameMain.GameplayGame || miniGameMode)
        {
            // Takes the valid notes of the first change in slot order, left hand first, dropping
            // unused -1 slots.
            var firstMidiNotes = firstColoring.midiNotesPerFingers.Where((note) => note >= 0).ToList();
            pianoFingerSetupCalibration.StartCalibrationForMidiNotes(firstMidiNotes, confirmColorChanges);
        }

        if (MiniGameMain.GameplayGame)
        {
            if (miniGameMode)
            {
                bigPianoHands.ShowHands(true, true, true);
                bigPianoHands.ShowHandsAgain();
            }
            else
            {
                // Hide the piano sounds calibration hands on the gameplay scene
                bigPianoHands.ShowHands(false, false, true);
            }
        }
    }

    /// <summary>
    /// Asks for calibration without confirming color changes and outside mini-game mode.
    /// </summary>
    public void Recalibrate()
    {
        bigPianoHands.ShowHandsAgain();
        pianoKeys.UnpressAllKeys();

        SetupFingerCalibration(false, false);
    }

    public void CalibrateForMiniGame()
    {
        bigPianoHands.ShowHandsAgain();
        pianoKeys.UnpressAllKeys();

        SetupFingerCalibration(true, true);
    }

    /// <summary>
    /// Clearing the processed index makes the next Update reapply the coloring to the freshly reset
    /// keys.
    /// </summary>
    private void HandleExerciseEvaluationReset(UnityEngine.Object sender, string message)
    {
        pianoKeys.ResetAllKeys();
        ResetCachedIndices();
    }

    public void HighlightKeyPressed(int midiNote, bool isPressed, bool animate)
    {
        pianoKeys.ShowKeyHighlight(midiNote, isPressed, animate);
    }

    /// <summary>
    /// Walks every event once and records only notes fingered by the given hand. The list always
    /// begins with a change at event 0, so a later search for any event index finds an entry at or
    /// before it. Example: left finger 1 plays 48 at event 0, finger 2 plays 50 at event 1, then
    /// finger 1 plays 52 at event 2; the first two fit one change spanning events 0–1, and event 2
    /// starts a second change.
    /// </summary>
    private System.Collections.Generic.List<FingerColoringChange>
        CreateFingerColoringSchemeForHand(ExerciseSong exerciseSong, HandType hand)
    {
        var result = new System.Collections.Generic.List<FingerColoringChange>();

        int exerciseEventCount = exerciseSong.GetExerciseEventCount();

        FingerColoringChange currentColoring = new FingerColoringChange(0);
        result.Add(currentColoring);

        // Each event stores frets, so notes are derived from these open-string pitches.
        sbyte[] openStringMidiNotes = exerciseSong.GetWelEvaluator().GetOpenStringMidiNotes();

        for (int eventIndex = 0; eventIndex < exerciseEventCount; eventIndex++)
        {
            var exerciseEvent = exerciseSong[eventIndex];
            ReadonlyArray<sbyte> fingerIndices = exerciseEvent.Fingers;

            // Writes into the shared eventMidiNotes buffer, which is read by position together
            // with the finger indices of the same event.
            FretsAndActions.FretsToMIDINotes(exerciseEvent, openStringMidiNotes, eventMidiNotes);

            for (int i = 0, len = fingerIndices.Length; i < len; i++)
            {
                int midiNote = eventMidiNotes[i];
                var fingerIndex = fingerIndices[i];

                // Strings with no note or no finger assigned are ignored.
                if (! IsValidMidiNote(midiNote) || ! IsValidFingerIndex(fingerIndex))
                {
                    continue;
                }

                var fingerHand = GetHandForFingerIndex(fingerIndex);
                if (fingerHand != hand)
                {
                    continue;
                }

                // Only this hand's slots are ever filled in this list, so the scan over all ten
                // slots in effect checks the same hand.
                bool isNoteReservedByAnotherFinger =
                    IsMidiNoteAlreadyReservedForOtherFingers(
                        currentColoring.midiNotesPerFingers, midiNote, fingerIndex);

                // A repeat of the same finger on the same note keeps the current change, since
                // only a different valid note counts as a move.
                int prevSetMidiNote = currentColoring.midiNotesPerFingers[fingerIndex];

                // Second half of this ensures that colored key gets replaced if a pitch with another finger gets pressed
                bool thisFingerAlreadyPressed = prevSetMidiNote != midiNote && IsValidMidiNote(prevSetMidiNote);
                bool otherFingerAlreadyUses = isNoteReservedByAnotherFinger;

                // A split starts a fresh change holding only the notes already set in this event, so
                // earlier events keep their coloring and their notes are not carried over. For example, right thumb
                // (slot 5) on 60 and then on 62 starts a new change at the second event.
                if (thisFingerAlreadyPressed || otherFingerAlreadyUses)
                {
                    // Note was not set before and a finger is already coloring
                    var newColoring = new FingerColoringChange(eventIndex);
                    result.Add(newColoring);

                    // Only notes before i in this event are copied; the current note is written
                    // just below.
                    for (int j = 0; j < i; j++)
                    {
                        int earlierNote = eventMidiNotes[j];
                        var earlierFinger = fingerIndices[j];
                        if (IsValidMidiNote(earlierNote) && IsValidFingerIndex(earlierFinger) &&
                            GetHandForFingerIndex(earlierFinger) == hand)
                        {
                            newColoring.midiNotesPerFingers[earlierFinger] = earlierNote;
                        }
                    }

                    currentColoring = newColoring;
                }

                // Filling a previously empty slot does not split, so a hand's first notes extend
                // the change created at event 0.
                currentColoring.midiNotesPerFingers[fingerIndex] = midiNote;
                currentColoring.endingEventIndex = eventIndex;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns true when any slot other than fingerIndex already holds midiNote; an invalid note
    /// never counts as reserved.
    /// </summary>
    private static bool IsMidiNoteAlreadyReservedForOtherFingers(System.Collections.Generic.IList<int> pitchPerFinger,
        int midiNote, int fingerIndex)
    {
        if (! IsValidMidiNote(midiNote))
        {
            return false;
        }

        for (int i = 0; i < pitchPerFinger.Count; i++)
        {
            if (i == fingerIndex)
            {
                continue;
            }

            if (pitchPerFinger[i] == midiNote)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the change covering eventIndex, or, when the change starting at or before it has
    /// already ended, the next one so the upcoming fingering is shown early. Example: changes
    /// spanning 0–3 and 7–9 with eventIndex 5 give the change at 7; with no later change the result
    /// is null, which leaves that hand's slots empty.
    /// </summary>
    private FingerColoringChange GetApplicableFingerColoringForJointEvent(
        System.Collections.Generic.List<FingerColoringChange> coloringChanges, int eventIndex)
    {
        int currentColoring = FindCurrentColoringIndex(coloringChanges, eventIndex);
        var selectedChange = coloringChanges[currentColoring];
        if (selectedChange.endingEventIndex < eventIndex)
        {
            currentColoring++;
            if (currentColoring < coloringChanges.Count)
            {
                selectedChange = coloringChanges[currentColoring];
            }
            else
            {
                selectedChange = null;
            }
        }

        return selectedChange;
    }

    /// <summary>
    /// Merges two per-hand lists into one list whose entries start wherever either hand changes;
    /// e.g. left starts {0, 6} and right starts {0, 3} produce joint starts {0, 3, 6}.
    /// </summary>
    private System.Collections.Generic.List<FingerColoringChange>
        JoinFingerColoringPitches(System.Collections.Generic.List<FingerColoringChange> leftHandChanges,
            System.Collections.Generic.List<FingerColoringChange> rightHandChanges)
    {
        // Create a sorted list of unique starting indices for all coloring items
        var startingIndicesList = new System.Collections.Generic.List<int>(
            new System.Collections.Generic.HashSet<int>(
                leftHandChanges.Concat(rightHandChanges).Select((change) => change.startingEventIndex)));

        // Sorting keeps the joint list ordered by start for FindCurrentColoringIndex's binary
        // search; the HashSet removes starts both hands share.
        startingIndicesList.Sort();

        var resultColorings = new System.Collections.Generic.List<FingerColoringChange>();

        // For each index find left and right hand colorings which apply to this coloring item
        for (int i = 0; i < startingIndicesList.Count; i++)
        {
            int index = startingIndicesList[i];

            var newChangeItem = new FingerColoringChange(index);

            var leftColor = GetApplicableFingerColoringForJointEvent(leftHandChanges, index);
            if (leftColor != null)
            {
                // Copies only slots 0–4, so the right-hand half of the new item is untouched by
                // the left coloring.
                Array.Copy(leftColor.midiNotesPerFingers, newChangeItem.midiNotesPerFingers, FingerCount);
            }

            var rightColor = GetApplicableFingerColoringForJointEvent(rightHandChanges, index);
            if (rightColor != null)
            {
                // Copies slots 5–9 to the same positions in the joint item.
                Array.Copy(rightColor.midiNotesPerFingers, FingerCount, newChangeItem.midiNotesPerFingers, FingerCount,
                    FingerCount);
            }

            resultColorings.Add(newChangeItem);
        }

        return resultColorings;
    }

    private void CreateFingerColoringScheme()
    {
        // With no exercise song the list stays empty, so Update finds no coloring and
        // SetupFingerCalibration returns early.
        fingerColorChanges.Clear();

        var exerciseSong = LanleTor.Instance.GetExerciseSong();

        if (exerciseSong == null)
        {
            return;
        }

        var leftHandChanges = CreateFingerColoringSchemeForHand(exerciseSong, HandType.Left);
        var rightHandChanges = CreateFingerColoringSchemeForHand(exerciseSong, HandType.Right);

        fingerColorChanges = JoinFingerColoringPitches(leftHandChanges, rightHandChanges);

        // Old colors are cleared and the processed index reset so the next Update paints the new
        // first applicable coloring.
        pianoKeys.ResetAllKeys();
        ResetCachedIndices();
    }

    private void ResetCachedIndices()
    {
        processedColoringChangeId = -1;
    }

    /// <summary>
    /// Copies each valid note/finger pair of one event into its finger slot, overwriting any
    /// earlier note there; both arrays are indexed by the same position.
    /// </summary>
    private static void AddFingeringInfo(int[] midiNotes, sbyte[] fingerIndex, FingerColoringChange coloringItem)
    {
        for (int i = 0, midiNotesLen = midiNotes.Length; i < midiNotesLen; i++)
        {
            int midiNote = midiNotes[i];
            var fingerNr = fingerIndex[i];

            if (! IsValidMidiNote(midiNote) || ! IsValidFingerIndex(fingerNr))
            {
                continue;
            }

            coloringItem.midiNotesPerFingers[fingerNr] = midiNote;
        }
    }

    /// <summary>
    /// Indices 5 and above are right-hand fingers; anything below 5, including negative values, is
    /// not.
    /// </summary>
    private static bool IsRightHandFinger(int fingerIndex)
    {
        return fingerIndex >= FingerCount;
    }

    private static HandType GetHandForFingerIndex(int fingerIndex)
    {
        return fingerIndex < FingerCount ? HandType.Left : HandType.Right;
    }

    private static bool IsValidMidiNote(int midiNote)
    {
        return midiNote >= 0;
    }

    /// <summary>
    /// Valid finger indices are 0 through 9, five per hand.
    /// </summary>
    private static bool IsValidFingerIndex(int fingerIndexFinal)
    {
        return fingerIndexFinal >= 0 && fingerIndexFinal < FingerCount * 2;
    }

    /// <summary>
    /// Shared buffer for one converted event, six entries; every conversion in this class
    /// overwrites it, so its contents hold only until the next call.
    /// </summary>
    private readonly static int[] eventMidiNotes = new int[] {-1, -1, -1, -1, -1, -1};

    /// <summary>
    /// Gathers the lowest and highest note each hand plays across all events. A hand that plays
    /// nothing gets null.
    /// </summary>
    public static void GetCurrentExerciseEventsMidiNoteRanges(ExerciseSong exerciseSong,
        out Range<int> leftHandMidiRange, out Range<int> rightHandMidiRange)
    {
        sbyte[] openStringMidiNotes = exerciseSong.GetWelEvaluator().GetOpenStringMidiNotes();

        // Starts with the lower bound above the upper, so the checks at the end can tell whether
        // any note was added.
        leftHandMidiRange = new Range<int>(128, 0);
        rightHandMidiRange = new Range<int>(128, 0);

        for (int i = 0, exerciseEventCount = exerciseSong.GetExerciseEventCount(); i < exerciseEventCount; i++)
        {
            var exerciseEvent = exerciseSong[i];

            FretsAndActions.FretsToMIDINotes(exerciseEvent, openStringMidiNotes, eventMidiNotes);

            for (int j = 0; j < eventMidiNotes.Length; j++)
            {
                int midiNote = eventMidiNotes[j];
                if (midiNote < 0)
                {
                    continue;
                }

                var fingerIndices = exerciseEvent.Fingers;
                var fingerIndex = fingerIndices[j];

                // Notes are not checked for a valid finger here, so a note whose finger index is
                // below 5, negative included, counts toward the left hand.
                if (IsRightHandFinger(fingerIndex))
                {
                    rightHandMidiRange.AddToRange(midiNote);
                }
                else
                {
                    leftHandMidiRange.AddToRange(midiNote);
                }
            }
        }

        // Still inverted means no note reached this hand.
        if (leftHandMidiRange.UpperBound < leftHandMidiRange.LowerBound)
        {
            leftHandMidiRange = null;
        }

        if (rightHandMidiRange.UpperBound < rightHandMidiRange.LowerBound)
        {
            rightHandMidiRange = null;
        }
    }

    /// <summary>
    /// The flag is passed on only as the third argument of the big hands' ShowHands call.
    /// </summary>
    private void UpdateKeyboardMidiRange(bool songListHighlight)
    {
        var exerciseSong = LanleTor.Instance.GetExerciseSong();
        if (exerciseSong == null)
        {
            return;
        }

        int exerciseEventCount = exerciseSong.GetExerciseEventCount();

        if (exerciseEventCount == 0)
        {
            // Keyboard is empty
            pianoKeys.ResetAllKeys();
            return;
        }

        Range<int> leftHandMidiRange, rightHandMidiRange;

        GetCurrentExerciseEventsMidiNoteRanges(exerciseSong, out leftHandMidiRange, out rightHandMidiRange);

        // Find out the range
        Range<int> range = new Range<int>(128, 0);

        // Both hand ranges are merged into one span; a hand without notes contributes nothing.
        if (leftHandMidiRange != null)
        {
            range.AddToRange(leftHandMidiRange.LowerBound);
            range.AddToRange(leftHandMidiRange.UpperBound);
        }

        if (rightHandMidiRange != null)
        {
            range.AddToRange(rightHandMidiRange.LowerBound);
            range.AddToRange(rightHandMidiRange.UpperBound);
        }

        // Apply limits to note range
        int lowMidiNote = range.LowerBound;
        // Example: left 48–55 and right 60–67 give 48–67; centering on 60 with distance max(12, 7)
        // = 12 gives 48–72, a span of 24, so no margin is added, and padding makes it 46–74.
        int highMidiNote = range.UpperBound;

        bool useCenterC = true;

        if (useCenterC)
        {
            int centerNote = 60;
            // Centering makes the span always 2 × distance, so it is even and the margin below
            // divides exactly.
            int maxDistanceFromCenter = Mathf.Max(Mathf.Abs(lowMidiNote - centerNote), Mathf.Abs(highMidiNote - centerNote));

            lowMidiNote = centerNote - maxDistanceFromCenter;
            highMidiNote = centerNote + maxDistanceFromCenter;
        }

        const int targetMidiNoteSpan = 2 * 12;

        int midiNoteSpan = highMidiNote - lowMidiNote;
        int missingMidiNotesToSpan = targetMidiNoteSpan - midiNoteSpan;

        // Example: only right hand 60–64 centers to 56–64 (span 8); 16 missing notes give a margin
        // of 8 each side, 48–72, padded to 46–74.
        if (missingMidiNotesToSpan > 0)
        {
            int missingMidiNotesMargin = Mathf.CeilToInt(missingMidiNotesToSpan / 2.0f);

            highMidiNote += missingMidiNotesMargin;
            lowMidiNote -= missingMidiNotesMargin;
        }

        const int keyBoardPadding = 2;

        highMidiNote += keyBoardPadding;
        lowMidiNote -= keyBoardPadding;

        pianoKeys.ShowMidiNoteRange(lowMidiNote, highMidiNote);

        pianoKeys.ResetRangeLabels();

        // Labels use each hand's real range, not the padded keyboard range.
        bool hasRightHand = rightHandMidiRange != null;
        bool hasLeftHand = leftHandMidiRange != null;

        if (hasRightHand)
        {
            pianoKeys.ShowNoteRangeLabel(rightHandMidiRange.LowerBound,
                rightHandMidiRange.UpperBound, "RIGHT HAND");
        }

        if (hasLeftHand)
        {
            pianoKeys.ShowNoteRangeLabel(leftHandMidiRange.LowerBound,
                leftHandMidiRange.UpperBound, "LEFT HAND");
        }

        smallPianoHands.ShowHands(hasLeftHand, hasRightHand);
        bigPianoHands.ShowHands(hasLeftHand, hasRightHand, songListHighlight);
    }

    /// <summary>
    /// Each frame picks which coloring to show and which event's keys appear pressed.
    /// </summary>
    private void Update()
    {
        var exerciseSong = LanleTor.Instance.GetExerciseSong();

        if (exerciseSong == null)
            return;

        int lastEventIndex = exerciseSong.GetLastStartedEventIndex();
        int lastEndedEventIndex = exerciseSong.GetLastEndedEventIndex();
        int nextStartingEventIndex = exerciseSong.GetNextStartingEventIndex();

        // True when the most recently started event has also ended, so no event is treated as
        // held.
        bool allEventsPressed = lastEventIndex == lastEndedEventIndex;

        var fingerColoringEventSearchIndex = lastEventIndex;
        // Before any event starts, or between events, the coloring looks ahead to the next event
        // so its fingering appears early.
        if (fingerColoringEventSearchIndex < 0 || allEventsPressed)
        {
            fingerColoringEventSearchIndex = nextStartingEventIndex;
        }

        UpdateFingerColoring(fingerColoringEventSearchIndex);

        // Pressed keys follow only the held event; -1 clears them and is ignored by
        // SetPressedKeysForEventIndex.
        int pressedMidiEventIndex = lastEventIndex;
        if (allEventsPressed)
        {
            pressedMidiEventIndex = -1;
        }

        // Keys are re-pressed only when the held event changes; the old event's keys are released
        // before the new ones are pressed.
        if (pressedEventId != pressedMidiEventIndex)
        {
            SetPressedKeysForEventIndex(pressedEventId, false);
            SetPressedKeysForEventIndex(pressedMidiEventIndex, true);

            pressedEventId = pressedMidiEventIndex;
        }
    }

    /// <summary>
    /// One reusable search key, so a binary search each frame allocates nothing; only its
    /// startingEventIndex matters to the comparison.
    /// </summary>
    private static FingerColoringChange coloringEventComparisonItem = new FingerColoringChange(0);

    /// <summary>
    /// List.BinarySearch returns the match's index, or the bitwise complement of the next larger
    /// entry's index; the helper turns that into the index callers use as the change starting at or
    /// before the event. Example: starts [0, 3, 6] searched for 4 give ~2, and the change at index
    /// 1.
    /// </summary>
    private int FindCurrentColoringIndex(System.Collections.Generic.List<FingerColoringChange> colorings, int midiEventIndex)
    {
        coloringEventComparisonItem.startingEventIndex = midiEventIndex;
        int foundIndex = colorings.BinarySearch(coloringEventComparisonItem);
        return ArrayHelpers.GetPriorOrSameElementIndexFromBinarySearchResult(foundIndex);
    }

    private void UpdateFingerColoring(int midiEventIndex)
    {
        // An empty list or an event before every change can give an index outside the list; it is
        // still stored as processed so nothing is repainted until the index changes.
        int curColoringSlotId = FindCurrentColoringIndex(fingerColorChanges, midiEventIndex);

        if (curColoringSlotId != processedColoringChangeId)
        {
            if ((curColoringSlotId >= 0) && (curColoringSlotId < fingerColorChanges.Count))
            {
                ApplyFingerColoring(fingerColorChanges[curColoringSlotId].midiNotesPerFingers);
            }

            // Mark the coloring as processed already
            processedColoringChangeId = curColoringSlotId;
        }
    }

    private void ApplyFingerColoring(int[] midiNotesPerFingers)
    {
        // Clears all previous finger colors first, so slots left at -1 show uncolored keys.
        pianoKeys.ResetAllColors();

        for (int i = 0, midiNotesPerFingersLen = midiNotesPerFingers.Length; i < midiNotesPerFingersLen; i++)
        {
            int midiNote = midiNotesPerFingers[i];
            if (midiNote < 0)
            {
                continue;
            }

            // The color depends only on the finger within its hand, so slot 2 and slot 7 share a
            // color.
            var fingerColor = KeyboardFingerColor.FingeredPianoNoteColor((sbyte)(i % FingerCount));

            pianoKeys.LightUpKey(midiNote, fingerColor);
        }
    }

    /// <summary>
    /// Converts the event's frets to notes and marks each valid one pressed and highlighted with
    /// animation; out-of-range indices, including -1, do nothing.
    /// </summary>
    public void SetPressedKeysForEventIndex(int midiEventIndex, bool pressed)
    {
        var exerciseSong = LanleTor.Instance.GetExerciseSong();
        if (exerciseSong == null || midiEventIndex < 0 ||
            midiEventIndex >= exerciseSong.GetExerciseEventCount())
        {
            return;
        }

        var exerciseEvent = exerciseSong[midiEventIndex];
        var openStringMidiNotes = exerciseSong.GetWelEvaluator().GetOpenStringMidiNotes();

        // Overwrites the shared eventMidiNotes buffer, just like the other conversions in this
        // class.
        FretsAndActions.FretsToMIDINotes(exerciseEvent, openStringMidiNotes, eventMidiNotes);

        for (int i = 0; i < eventMidiNotes.Length; i++)
        {
            int midiNote = eventMidiNotes[i];
            if (midiNote >= 0)
            {
                pianoKeys.ShowPressedKey(midiNote, pressed);
                HighlightKeyPressed(midiNote, pressed, true);
            }
        }
    }
}
