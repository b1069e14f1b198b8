using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// The evaluator core: holds the exercise's events (EvaluatorEvent, one an exercise event), the
    /// ring buffer of analysis frames (SalienceFrame) and the MIDI presses, hands each active event to
    /// the evaluator of its type (percussion, singing, bends) and tells its listeners which events
    /// were evaluated, with their success and timing.
    /// Frames and MIDI presses come from the input side (AddEvaluationFrame, AddMidiNote); Evaluate
    /// runs the evaluators up to a time of the song.
    /// </summary>
    public class WelEvaluator : IExerciseEvaluationSource, IDisposable
    {
        /// <summary>Frames kept in the ring buffer (about 5 s at the default hop).</summary>
        public const int FrameBufferLength = 512;
        public const int DefaultHopSize = 441;
        /// <summary>Notes of the salience analysis: MIDI 24 to 107, seven salience bins a semitone.</summary>
        public const int NoteCount = 84;
        public const int LowestNote = 24;
        public const int BinsPerNote = 7;
        public const int CriticalBandCount = 24;

        /// <summary>In waitForNote mode a found single note is marked up only after this many frames.</summary>
        public static int singleNoteSearchEndTime = 10;
        /// <summary>Attempts in waitForNote mode after which a better value no longer replaces the first one.</summary>
        public static int waitForNoteMaxAttempts = 3;

        public readonly float sampleRate;
        public readonly int hopSize;

        /// <summary>
        /// The magnitude spectrum of the newest microphone frame (the spectrogram pages read it on
        /// each VoiceEvaluationUpdated): hopSize + 1 bins of specBinSize Hz from 0 Hz. The mic frames
        /// are analysed by the native engine, which hands the evaluator no spectrum here, so it stays 0.
        /// </summary>
        public readonly float[] micSpec;

        /// <summary>Width in Hz of a bin of micSpec: the sample rate over the frame of two hops.</summary>
        public double specBinSize => sampleRate / (2.0 * hopSize);

        internal readonly SalienceFrame[] evaluationFrames;
        /// <summary>Index of the newest frame in evaluationFrames; -1 while none has come.</summary>
        internal int lastEvalFrameId = -1;
        internal int analysisFrameInteger => lastEvalFrameId < 0 ? 0 : lastEvalFrameId;
        internal SalienceFrame[] timePoints => evaluationFrames;
        internal int endIdx => lastEvalFrameId < 0 ? 0 : lastEvalFrameId;
        /// <summary>Samples analysed so far.</summary>
        internal int recordedSamplesHistoryCount;

        internal readonly List<EvaluatorEvent> events = new List<EvaluatorEvent>();
        internal IList<EvaluatorEvent> evaluatorEvents => events;
        internal IList<EvaluatorEvent> eventsOfScore => events;

        /// <summary>How early or late a played event may come.</summary>
        public TimeSpan evalTimeTolerance = TimeSpan.FromMilliseconds(150);

        internal sbyte[] tuning = InstrumentEx.GetStandardOpenStringNotes(Instrument.Guitar);
        internal sbyte[] vclefActual => tuning;
        /// <summary>Lowest note and number of notes the singing evaluation knows.</summary>
        internal int vMinMidi = LowestNote;
        internal int vNumBanks = NoteCount;
        internal int globalTaskIndex;
        /// <summary>Frames searched back for a played note in waitForNote mode.</summary>
        internal int waitForNoteLookBackFrames = 20;
        internal bool storeDevData;
        /// <summary>Frequency (Hz) of each salience bin, and the bin of each note from vMinMidi.</summary>
        internal readonly float[] TimeFrequencyScale;
        internal readonly int[] vFrequencyMases;
        internal readonly NoiseFloorEstimator noiseFloorEstimator;
        internal readonly ScoreState scoreState;
        /// <summary>Evidence of a string's pitch offset, gathered from recorded notes.</summary>
        internal readonly OffsetLocator offsetLocator = new OffsetLocator(9, 6);
        /// <summary>The usual salience of each note: the peak, fading by half in about 5 s.</summary>
        internal readonly float[] noteSalienceReference = new float[NoteCount];
        /// <summary>How the electric guitar comes in: 0 through the microphone (the outer strings' octaves can be confused), 1 plugged in.</summary>
        internal int electricGuitarInputMode;
        /// <summary>Singing and bend feedback, handed to the listeners on the main thread.</summary>
        internal readonly UnityThreadEvent<VoiceEvaluationState> feedbackGuiManager =
            UnityThreadEvent.CreateForReferenceType<VoiceEvaluationState>(8);
        internal readonly UnityThreadEvent<BendEvaluationState> eventQueue =
            UnityThreadEvent.CreateForReferenceType<BendEvaluationState>(8);
        internal float salienceLoThreshCurrentlyRegistered = 0.05f;

        public Instrument SelectedInstrument { get; private set; }
        public Instrument CurrentInstrument => SelectedInstrument;
        public UserInputType InputType = UserInputType.MIDI;
        public bool PauseEvaluation { get; set; }

        /// <summary>
        /// While set (a phrase the player goes through at their own pace), the events are waited
        /// for one at a time, in order from the song time: the first active event not decided yet
        /// is the waited one (told on WaitingForEventChanged), and once it is decided the next one is.
        /// </summary>
        public bool AutoCycleThroughWaitedEvents { get; set; }
        private int waitedEventIndex = -1;
        public TimeSpan CurrentLatencyCompensation { get; set; }

        /// <summary>
        /// Developer tool: whether played performances are kept for sending (the dev menu turns it on).
        /// </summary>
        public bool recordPerformances { get; private set; }

        /// <summary>
        /// How far the evaluator's own estimate of the playback-to-mic delay can be trusted, 0 to 1.
        /// This evaluator makes no estimate of its own (the delay comes from the latency
        /// measurement), so it stays 0.
        /// </summary>
        public float roundTripLatencyEstimateReliability { get; private set; }

        public void SetRecordPerformances(bool record)
        {
            recordPerformances = record;
        }

        /// <summary>The results of the events evaluated while recording, kept until sent (dev menu).</summary>
        private readonly List<Dictionary<string, object>> recordedPerformance = new List<Dictionary<string, object>>();

        public bool HasRecordedPerformanceData()
        {
            return recordedPerformance.Count > 0;
        }

        /// <summary>
        /// data: the kept results ("events": index, success, timing offset in ms, mode of each);
        /// files: the audio of the expected notes, of which this evaluator keeps none (empty).
        /// Both null when nothing was recorded.
        /// </summary>
        public void GetRecordedPerformanceData(out Dictionary<string, object> data, out Dictionary<string, object>[] files)
        {
            if (recordedPerformance.Count == 0)
            {
                data = null;
                files = null;
                return;
            }
            data = new Dictionary<string, object> { { "events", new List<Dictionary<string, object>>(recordedPerformance) } };
            files = new Dictionary<string, object>[0];
        }

        public void ClearRecordedPerformanceDataStash()
        {
            recordedPerformance.Clear();
        }

        /// <summary>
        /// Whether a neural-network evaluator is loaded for the piano. This evaluator has none; it
        /// evaluates from the analysis frames and MIDI presses alone.
        /// </summary>
        public bool DNNEvaluatorExists()
        {
            return false;
        }

        /// <summary>The song being evaluated (id, title, level) and who plays it; kept with the development data.</summary>
        public string SongId { get; private set; }
        public string SongTitle { get; private set; }
        public int SongLevel { get; private set; }
        public string PlayerName { get; private set; }

        public void SetSongMetaData(string songId, string title, int level, string username)
        {
            SongId = songId;
            SongTitle = title;
            SongLevel = level;
            PlayerName = username;
        }

        /// <summary>
        /// Octaves between what the player plays and the notes of the events sounding at the
        /// evaluated song time, judged on the newest analysis frame: the shift (-3 to 3 octaves)
        /// whose notes sound at least twice as strong as the expected ones, the strongest of them;
        /// 0 when no shift does; null before any frame or while no pitched event sounds.
        /// </summary>
        public int? UserOctaveRelativeToCorrect
        {
            get
            {
                if (lastEvalFrameId < 0)
                    return null;
                float[] noteSals = evaluationFrames[lastEvalFrameId].noteSals;
                var expected = new List<int>();
                for (int index = 0; index < events.Count; index++)
                {
                    var evaluatorEvent = events[index];
                    if (evaluatorEvent.Event == null || !scoreState.IsActive(index))
                        continue;
                    if (scoreState.currentTime < evaluatorEvent.OnsetTime || scoreState.currentTime >= evaluatorEvent.OnsetTime + evaluatorEvent.Duration)
                        continue;
                    for (int s = 0; s < evaluatorEvent.Event.StringCount && s < tuning.Length; s++)
                    {
                        if (evaluatorEvent.FretsAndActions.StringHasPitch(s))
                            expected.Add(FretsAndActions.GetMidiOnString(evaluatorEvent.FretsAndActions, tuning, s) - vMinMidi);
                    }
                }
                if (expected.Count == 0)
                    return null;
                float expectedSalience = SalienceOfNotes(noteSals, expected, 0);
                int best = 0;
                float bestSalience = 2f * expectedSalience;
                for (int octave = -3; octave <= 3; octave++)
                {
                    float salience = SalienceOfNotes(noteSals, expected, 12 * octave);
                    if (octave != 0 && salience > bestSalience)
                    {
                        best = octave;
                        bestSalience = salience;
                    }
                }
                return best;
            }
        }

        private static float SalienceOfNotes(float[] noteSals, List<int> notes, int shift)
        {
            float sum = 0f;
            foreach (int note in notes)
            {
                int shifted = note + shift;
                if (shifted >= 0 && shifted < noteSals.Length)
                    sum += noteSals[shifted];
            }
            return sum;
        }

        /// <summary>
        /// Told that the player is heard only faintly: the low salience threshold the singing
        /// evaluation registers notes from is halved (down to a floor), so quieter playing still
        /// counts.
        /// </summary>
        public void InformEvaluatorThatPlayerAudioLevelIsLow()
        {
            salienceLoThreshCurrentlyRegistered = Math.Max(0.005f, salienceLoThreshCurrentlyRegistered * 0.5f);
        }

        private List<EvaluatorEvent> stashedEvents;
        private readonly List<MidiNoteEvent> midiBuffer = new List<MidiNoteEvent>();

        private readonly MidiPercEvaluator percussionEvaluator = new MidiPercEvaluator();
        private VoiceEvaluator voiceEvaluator;

        /// <summary>The evaluator of sung notes (made with the evaluator, so its frame hop is known from the start).</summary>
        public VoiceEvaluator VoiceEvaluator
        {
            get { return voiceEvaluator; }
        }
        private readonly SingleNoteEvaluator singleNoteEvaluator = new SingleNoteEvaluator(0f, 1f);
        /// <summary>Follows the bends of the events, several at once.</summary>
        internal readonly PolyBendEvaluator polyBendEvaluator;

        private readonly Subject<EventSuccessAndTiming> eventEvaluatedSubject = new Subject<EventSuccessAndTiming>();
        private readonly Subject<EventTiming> eventTimingSubject = new Subject<EventTiming>();
        private readonly Subject<EvaluationResetArgs> eventsResetSubject = new Subject<EvaluationResetArgs>();
        private readonly Subject<AutoPauseArgs> waitingSubject = new Subject<AutoPauseArgs>();
        private readonly Subject<EventSuccessAndTiming> wrongWhileWaitingSubject = new Subject<EventSuccessAndTiming>();
        private readonly Subject<PianoCalibrationEvaluationArgs> singleNoteSubject = new Subject<PianoCalibrationEvaluationArgs>();
        private readonly Subject<KeyedList<int, EvaluatedStringLevels>> stringLevelsSubject = new Subject<KeyedList<int, EvaluatedStringLevels>>();
        private readonly Subject<float> totalSuccessSubject = new Subject<float>();
        private readonly Subject<float> rmsMinusCrosstalkSubject = new Subject<float>();
        private readonly Subject<float> averageRmsSubject = new Subject<float>();
        private readonly Subject<bool> playbackDominatesSubject = new Subject<bool>();
        private float averageRmsMicTotal;

        public WelEvaluator(float sampleRate)
        {
            this.sampleRate = sampleRate;
            hopSize = DefaultHopSize;
            micSpec = new float[hopSize + 1];
            evaluationFrames = new SalienceFrame[FrameBufferLength];
            for (int i = 0; i < evaluationFrames.Length; i++)
                evaluationFrames[i] = new SalienceFrame(NoteCount, NoteCount * BinsPerNote, CriticalBandCount);
            SelectedInstrument = Instrument.Guitar;
            TimeFrequencyScale = new float[NoteCount * BinsPerNote];
            for (int bin = 0; bin < TimeFrequencyScale.Length; bin++)
                TimeFrequencyScale[bin] = Drasaren.DSPUtilities.FrequencyScale.MidiNoteToHz(LowestNote + bin / (float)BinsPerNote);
            vFrequencyMases = new int[NoteCount];
            for (int note = 0; note < NoteCount; note++)
                vFrequencyMases[note] = note * BinsPerNote;
            noiseFloorEstimator = new NoiseFloorEstimator(TimeFrequencyScale.Length);
            scoreState = new ScoreState(() => events.Count);
            polyBendEvaluator = new PolyBendEvaluator(false, hopSize / sampleRate, 0f, 1f);
            voiceEvaluator = new VoiceEvaluator(this);
        }

        public IObservable<EventSuccessAndTiming> EventEvaluated => eventEvaluatedSubject;
        internal IObservable<EventSuccessAndTiming> eventEvaluated => eventEvaluatedSubject;
        public IObservable<EventTiming> EventTimingEvaluated => eventTimingSubject;
        public IObservable<EvaluationResetArgs> EventsReset => eventsResetSubject;
        public IObservable<EvaluationResetArgs> AllEventsReset => eventsResetSubject;
        public IObservable<AutoPauseArgs> WaitingForEventChanged => waitingSubject;
        /// <summary>While waiting for an event (waitForNote), each wrong attempt at it; the event stays waited for.</summary>
        public IObservable<EventSuccessAndTiming> AutopauseWrongEventEvaluated => wrongWhileWaitingSubject;
        public IObservable<VoiceEvaluationState> VoiceEvaluationUpdated => feedbackGuiManager;
        internal IObservable<VoiceEvaluationState> voiceEvaluationStateUpdated => feedbackGuiManager;
        public IObservable<BendEvaluationState> BendEvaluationUpdated => eventQueue;
        internal IObservable<PianoCalibrationEvaluationArgs> singleNoteEvaluated => singleNoteSubject;
        /// <summary>On every frame, how strongly each active event's strings sound (keyed by the event's index).</summary>
        public IObservable<KeyedList<int, EvaluatedStringLevels>> ExerciseatedStringLevels => stringLevelsSubject;
        /// <summary>On every frame, the total level (0 to 100) of the first event.</summary>
        public IObservable<float> TotalSuccess => totalSuccessSubject;
        /// <summary>On every frame: the mic level left after the playback's crosstalk is taken out.</summary>
        public IObservable<float> RmsMicMinusCrosstalk => rmsMinusCrosstalkSubject;
        /// <summary>On every frame: the mic level, averaged over about a second.</summary>
        public IObservable<float> GameplayAverageRmsMicTotal => averageRmsSubject;
        /// <summary>On every frame: whether most of what the mic hears is the playback (less than a quarter left after crosstalk).</summary>
        public IObservable<bool> GamePlaybackDominatesMicSignal => playbackDominatesSubject;

        public ExerciseEvent ExerciseEventAt(int eventIndex)
        {
            return events[eventIndex].Event;
        }

        #region events

        /// <summary>Adds an event to evaluate; returns its index.</summary>
        public int LoadExercise(ExerciseEvent exerciseEvent, int firstString = -1, int lastString = -1)
        {
            if (exerciseEvent == null)
                return -1;
            events.Add(new EvaluatorEvent(exerciseEvent));
            return events.Count - 1;
        }

        private int lastRegionIndex = -1;

        /// <summary>
        /// Loads a chord region event (arpeggio or strumming). The loader hands a region on again with
        /// each beat that adds to it: a region of the same type and start as the one loaded last replaces
        /// it. Returns its index.
        /// </summary>
        public int LoadChordRegion(ExerciseEvent regionEvent)
        {
            if (regionEvent == null)
                return -1;
            if (lastRegionIndex >= 0 && lastRegionIndex < events.Count && events[lastRegionIndex].Type == regionEvent.Type
                && events[lastRegionIndex].OnsetTime == regionEvent.Onset)
            {
                events[lastRegionIndex] = new EvaluatorEvent(regionEvent);
                return lastRegionIndex;
            }
            lastRegionIndex = LoadExercise(regionEvent);
            return lastRegionIndex;
        }

        /// <summary>Ends loading an exercise: every loaded event is evaluated.</summary>
        public void ebXfeOf()
        {
            lastRegionIndex = -1;
            scoreState.SetActiveEvents(null);
        }

        public int BufferSingleMidiNote(ExerciseEvent exerciseEvent, int firstString, int lastString)
        {
            return LoadExercise(exerciseEvent, firstString, lastString);
        }

        public void clearExercise()
        {
            events.Clear();
            scoreState.SetActiveEvents(null);
            eventsResetSubject.OnNext(new EvaluationResetArgs(null));
        }

        /// <summary>Sets the events evaluated (indices into the events); null evaluates them all.</summary>
        public void setActiveEventsForEvaluation(int[] eventIndices)
        {
            scoreState.SetActiveEvents(eventIndices);
        }

        public void SetEvaluatedStrings(int[] eventIndices)
        {
            setActiveEventsForEvaluation(eventIndices);
        }

        /// <summary>Keeps the song's events aside while another exercise (e.g. a calibration) runs.</summary>
        public void EnterAlternativeExercise()
        {
            stashedEvents = new List<EvaluatorEvent>(events);
            events.Clear();
            scoreState.SetActiveEvents(null);
        }

        public void ExitAlternativeExercise()
        {
            events.Clear();
            if (stashedEvents != null)
                events.AddRange(stashedEvents);
            stashedEvents = null;
            scoreState.SetActiveEvents(null);
        }

        /// <summary>Forgets the results of the events from the given time on; earlier ones keep theirs.</summary>
        public void ResetEvaluationFrom(TimeSpan time)
        {
            foreach (var evaluatorEvent in events)
            {
                if (evaluatorEvent.Event == null || evaluatorEvent.OnsetTime < time)
                    continue;
                evaluatorEvent.Reset();
                eventsResetSubject.OnNext(new EvaluationResetArgs(evaluatorEvent.Event));
            }
        }

        /// <summary>Forgets every result; with a tuning given, it becomes the open strings.</summary>
        public void ResetEvaluationAndTuning(sbyte[] openStringMidiNotes)
        {
            if (openStringMidiNotes != null)
                tuning = openStringMidiNotes;
            foreach (var evaluatorEvent in events)
                evaluatorEvent.Reset();
            eventsResetSubject.OnNext(new EvaluationResetArgs(null));
        }

        public void SetOpenStringMidiNotes(IList<sbyte> openStringMidiNotes, int capo = -1)
        {
            var notes = new sbyte[openStringMidiNotes.Count];
            openStringMidiNotes.CopyTo(notes, 0);
            tuning = notes;
        }

        public sbyte[] GetOpenStringMidiNotes()
        {
            return tuning;
        }

        /// <summary>How the bend trackers judge bends (while playing an exercise or in the bend trainer).</summary>
        public void SetBendEvaluationMode(BendEvaluationMode mode)
        {
            polyBendEvaluator.SetBendEvaluationMode(mode);
        }

        public void SetEvaluatedInstrument(Instrument instrument, object weights = null, bool resetTuning = true)
        {
            SelectedInstrument = instrument;
            if (resetTuning)
                tuning = InstrumentEx.GetStandardOpenStringNotes(instrument);
        }

        #endregion

        #region input

        /// <summary>
        /// Takes the newest analysis frame into the ring buffer, follows the background level and,
        /// when singing is evaluated, the sung pitch curve.
        /// </summary>
        internal void AddEvaluationFrame(SalienceFrame frame, EvaluationMode mode)
        {
            lastEvalFrameId = (lastEvalFrameId + 1) % evaluationFrames.Length;
            frame.CopyTo(evaluationFrames[lastEvalFrameId]);
            recordedSamplesHistoryCount += hopSize;
            noiseFloorEstimator.Update(frame.sals);
            float fade = (float)Math.Pow(0.5, hopSize / sampleRate / 5.0);
            for (int note = 0; note < noteSalienceReference.Length && note < frame.noteSals.Length; note++)
                noteSalienceReference[note] = Math.Max(noteSalienceReference[note] * fade, frame.noteSals[note]);
            if (SelectedInstrument == Instrument.Voice)
                voiceEvaluator.CallUpdateEvaluatorFor(lastEvalFrameId, mode, this);
            MeasureStringLevels(evaluationFrames[lastEvalFrameId]);
            float averaging = 1f - (float)Math.Pow(0.5, hopSize / sampleRate);
            averageRmsMicTotal += averaging * (frame.rmsMicTotal - averageRmsMicTotal);
            rmsMinusCrosstalkSubject.OnNext(frame.rmsMicMinusCrosstalk);
            averageRmsSubject.OnNext(averageRmsMicTotal);
            playbackDominatesSubject.OnNext(frame.rmsMicTotal > 0f && frame.rmsMicMinusCrosstalk < 0.25f * frame.rmsMicTotal);
        }

        /// <summary>
        /// The level of each pitched string of the active events: its note's salience against the
        /// frame's strongest note, 0 to 100; an event's total level is that of its weakest string.
        /// </summary>
        private void MeasureStringLevels(SalienceFrame frame)
        {
            float strongest = MathConstants.sqrtEpsilon;
            foreach (float salience in frame.noteSals)
                strongest = Math.Max(strongest, salience);
            var levels = new KeyedList<int, EvaluatedStringLevels>();
            scoreState.ResetActiveEventIteration();
            int index;
            while ((index = scoreState.NextActiveEventIndex()) != -1)
            {
                var evaluatorEvent = events[index];
                if (evaluatorEvent.Event == null)
                    continue;
                float total = 100f;
                bool anyString = false;
                for (int s = 0; s < evaluatorEvent.normalizedStringLevels.Length; s++)
                {
                    evaluatorEvent.normalizedStringLevels[s] = 0f;
                    if (s >= evaluatorEvent.Event.StringCount || s >= tuning.Length || !evaluatorEvent.FretsAndActions.StringHasPitch(s))
                        continue;
                    int note = FretsAndActions.GetMidiOnString(evaluatorEvent.FretsAndActions, tuning, s) - vMinMidi;
                    float level = note >= 0 && note < frame.noteSals.Length ? 100f * frame.noteSals[note] / strongest : 0f;
                    evaluatorEvent.normalizedStringLevels[s] = level;
                    total = Math.Min(total, level);
                    anyString = true;
                }
                evaluatorEvent.totalLevel = anyString ? total : 0f;
                var stringLevels = new EvaluatedStringLevels();
                stringLevels.UpdateFrom(index, evaluatorEvent);
                levels.Update(index, stringLevels);
            }
            EvaluatedStringLevels first;
            if (levels.TryGetValue(0, out first))
                totalSuccessSubject.OnNext(first.TotalLevel);
            stringLevelsSubject.OnNext(levels);
        }

        /// <summary>A MIDI key or pad pressed at the given input time.</summary>
        public void AddMidiNote(TimeSpan time, byte midiNote, byte velocity)
        {
            midiBuffer.Add(new MidiNoteEvent(time - CurrentLatencyCompensation, midiNote, velocity, null));
        }

        public void ClearMidiBuffer()
        {
            midiBuffer.Clear();
        }

        /// <summary>
        /// Finds the MIDI presses within the tolerance around an event's time that no other event has
        /// taken: startIdx counts those at or before the time, endIdx those after it; times[0] gets
        /// the nearest one, which the event takes (idx is its place in the buffer, -1 if none).
        /// </summary>
        internal void GetEventPressEvalIndexes(out int startIdx, out int endIdx, out int idx,
            TimeSpan eventTime, TimeSpan[] times, EvaluatorEvent evaluatorEvent, EvaluationMode mode)
        {
            startIdx = 0;
            endIdx = 0;
            idx = -1;
            TimeSpan earliest = eventTime - evalTimeTolerance;
            TimeSpan latest = eventTime + evalTimeTolerance;
            TimeSpan bestDistance = TimeSpan.MaxValue;
            for (int i = 0; i < midiBuffer.Count; i++)
            {
                var press = midiBuffer[i];
                if (press.Event != null && !ReferenceEquals(press.Event, evaluatorEvent))
                    continue;
                bool inWindow = mode == EvaluationMode.waitForNote
                    ? press.TimeStamp >= earliest
                    : press.TimeStamp >= earliest && press.TimeStamp <= latest;
                if (!inWindow)
                    continue;
                if (press.TimeStamp <= eventTime)
                    startIdx++;
                else
                    endIdx++;
                TimeSpan distance = (press.TimeStamp - eventTime).Duration();
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    idx = i;
                }
            }
            if (idx >= 0)
            {
                var taken = midiBuffer[idx];
                taken.Event = evaluatorEvent;
                midiBuffer[idx] = taken;
                if (times != null && times.Length > 0)
                    times[0] = taken.TimeStamp;
            }
        }

        /// <summary>
        /// The MIDI notes played around an event (within the tolerance of its onset): those on the
        /// event's pitched strings are full sounds (their string gets its onset time and full
        /// quality), the others noise; fullSoundMidiPitch is the last full sound, or else the last noise.
        /// </summary>
        internal void GetEventMidiNoteCounts(out int fullSoundCount, out int noiseCount, out int fullSoundMidiPitch,
            float[] qualityByString, TimeSpan[] stringOnsetTimes, EvaluatorEvent evaluatorEvent, EvaluationMode mode)
        {
            fullSoundCount = 0;
            noiseCount = 0;
            fullSoundMidiPitch = -1;
            TimeSpan earliest = evaluatorEvent.OnsetTime - evalTimeTolerance;
            TimeSpan latest = evaluatorEvent.OnsetTime + evalTimeTolerance;
            int noisePitch = -1;
            for (int i = 0; i < midiBuffer.Count; i++)
            {
                var press = midiBuffer[i];
                if (press.TimeStamp < earliest || (mode != EvaluationMode.waitForNote && press.TimeStamp > latest))
                    continue;
                bool matched = false;
                for (int s = 0; s < evaluatorEvent.Event.StringCount && s < tuning.Length; s++)
                {
                    if (!evaluatorEvent.FretsAndActions.StringHasPitch(s))
                        continue;
                    if (FretsAndActions.GetMidiOnString(evaluatorEvent.FretsAndActions, tuning, s) != press.MidiNote)
                        continue;
                    matched = true;
                    stringOnsetTimes[s] = press.TimeStamp;
                    qualityByString[s] = 100f;
                }
                if (matched)
                {
                    fullSoundCount++;
                    fullSoundMidiPitch = press.MidiNote;
                }
                else
                {
                    noiseCount++;
                    noisePitch = press.MidiNote;
                }
            }
            if (fullSoundCount == 0)
                fullSoundMidiPitch = noisePitch;
        }

        #endregion

        #region evaluation

        /// <summary>
        /// Runs the evaluators on the active events that are not evaluated yet, up to the given song
        /// time. An event is decided when its evaluator accepts it, or when its window (onset plus the
        /// tolerance, or the note's length for singing) has passed; each decided event is told to the
        /// listeners once.
        /// </summary>
        public void Evaluate(TimeSpan songTime, EvaluationMode mode)
        {
            if (PauseEvaluation)
                return;
            scoreState.currentTime = songTime;
            scoreState.tolerance = evalTimeTolerance;
            if (AutoCycleThroughWaitedEvents)
            {
                EvaluateWaitedEvent(songTime);
                return;
            }
            for (int i = 0; i < events.Count; i++)
            {
                if (!scoreState.IsActive(i))
                    continue;
                var evaluatorEvent = events[i];
                if (evaluatorEvent.status != ExEventEvaluationStatus.notEvaluated || evaluatorEvent.Event == null)
                    continue;
                if (songTime < evaluatorEvent.OnsetTime - evalTimeTolerance)
                    continue;
                EvaluateEvent(i, songTime, mode);
            }
        }

        private void EvaluateWaitedEvent(TimeSpan songTime)
        {
            int waited = -1;
            for (int i = 0; i < events.Count && waited < 0; i++)
            {
                var evaluatorEvent = events[i];
                if (scoreState.IsActive(i) && evaluatorEvent.Event != null &&
                    evaluatorEvent.status == ExEventEvaluationStatus.notEvaluated &&
                    evaluatorEvent.OnsetTime >= songTime - evalTimeTolerance)
                    waited = i;
            }
            if (waited != waitedEventIndex)
            {
                waitedEventIndex = waited;
                if (waited >= 0)
                    waitingSubject.OnNext(new AutoPauseArgs(0, events[waited].Event, true));
            }
            if (waited >= 0)
                EvaluateEvent(waited, songTime, EvaluationMode.waitForNote);
        }

        private void EvaluateEvent(int i, TimeSpan songTime, EvaluationMode mode)
        {
            var evaluatorEvent = events[i];
            bool windowPassed;
            if (SelectedInstrument == Instrument.Voice)
            {
                if (lastEvalFrameId < 0)
                    return;
                windowPassed = songTime > evaluatorEvent.OnsetTime + evalTimeTolerance
                    + TimeExtensions.Min(evaluatorEvent.Duration, ScoreState.voiceNoteEvalWindowCap);
                int feedbackStatus = -1;
                evaluatorEvent.SetEvaluationInProgress(true);
                voiceEvaluator.EvaluateNote(i, mode, UserInputType.Audio, ref feedbackStatus, this);
                bool decided = !evaluatorEvent.evaluationInProgress;
                if (mode == EvaluationMode.waitForNote)
                {
                    // waiting for a sung note: each pass's result is told and forgotten, so the note is
                    // heard again with the next frames (its singing time rises while it is held); the
                    // one waiting for it decides when it is done
                    if (decided)
                        PublishEvaluated(i, mode);
                    evaluatorEvent.resetEvaluation(false);
                    return;
                }
                if (!decided)
                {
                    evaluatorEvent.status = ExEventEvaluationStatus.notEvaluated;
                    if (!windowPassed)
                        return;
                    evaluatorEvent.exEventRejectReason = ExEventRejectReason.micLevelAfterCrosstalk;
                }
                if (evaluatorEvent.pluckSuccess)
                    evaluatorEvent.progress = evaluatorEvent.lastContinuousMatch;
            }
            else
            {
                windowPassed = songTime > evaluatorEvent.OnsetTime + evalTimeTolerance;
                int oldMinPtEventIdx = 0;
                if (evaluatorEvent.Type == ExerciseEventType.percussive)
                    percussionEvaluator.Evaluate(i, mode, InputType, ref oldMinPtEventIdx, this);
                else if (evaluatorEvent.Type == ExerciseEventType.singleNote)
                {
                    var input = InputType == UserInputType.MIDI ? UserInputType.MIDI : UserInputType.Audio;
                    if (input == UserInputType.Audio && lastEvalFrameId < 0)
                        return;
                    int waitCounter = 0;
                    singleNoteEvaluator.Evaluate(i, mode, input, false, ref waitCounter, this);
                    bool heard = evaluatorEvent.pluckSuccess || evaluatorEvent.exEventRejectReason != ExEventRejectReason.punch;
                    if (heard)
                        singleNoteSubject.OnNext(new PianoCalibrationEvaluationArgs(i, evaluatorEvent, tuning));
                    if (mode == EvaluationMode.waitForNote)
                    {
                        windowPassed = false;
                        // a wrong note is told once; the player goes on trying
                        if (!evaluatorEvent.pluckSuccess)
                        {
                            if (heard)
                                wrongWhileWaitingSubject.OnNext(new EventSuccessAndTiming(i, evaluatorEvent, tuning, mode));
                            midiBuffer.RemoveAll(press => press.TimeStamp <= songTime);
                        }
                    }
                }
                else if (evaluatorEvent.Type == ExerciseEventType.chord)
                {
                    var input = InputType == UserInputType.MIDI ? UserInputType.MIDI : UserInputType.Audio;
                    if (input == UserInputType.Audio && lastEvalFrameId < 0)
                        return;
                    ChordEvaluator.Evaluate(i, mode, input, this);
                    // waiting for the chord: a wrong one is no result, the player goes on trying
                    if (mode == EvaluationMode.waitForNote)
                        windowPassed = false;
                }
                else if (evaluatorEvent.Type == ExerciseEventType.singleNoteWithBend)
                {
                    if (lastEvalFrameId < 0)
                        return;
                    int updateMarkupTime = 0;
                    BendEvaluator.EvaluateSingleNoteWithBend(i, mode, UserInputType.Poly, ref updateMarkupTime, this);
                    var bend = evaluatorEvent.expressions[evaluatorEvent.getSingleNoteActiveStringId()];
                    if (!bend.evaluationWasDone)
                        return;
                    // waiting for the note: no note yet is no result; the bend is followed again from the next onset
                    if (mode == EvaluationMode.waitForNote &&
                        bend.GetEvaluationResult().Value.rejectReason == ExpressionRejectReason.noteOnsetNotFound)
                    {
                        bend.Reset();
                        evaluatorEvent.status = ExEventEvaluationStatus.notEvaluated;
                        return;
                    }
                    if (evaluatorEvent.pluckSuccess)
                        evaluatorEvent.progress = evaluatorEvent.detectedOnsetTime ?? evaluatorEvent.OnsetTime;
                    windowPassed = true;
                }
                else
                    return;
                if (!evaluatorEvent.pluckSuccess && !windowPassed)
                {
                    evaluatorEvent.status = ExEventEvaluationStatus.notEvaluated;
                    return;
                }
            }
            evaluatorEvent.status = ExEventEvaluationStatus.evaluated;
            PublishEvaluated(i, mode);
        }

        /// <summary>Tells the listeners the result and timing of an evaluated event.</summary>
        internal void PublishEvaluated(int eventIndex, EvaluationMode mode)
        {
            var evaluatorEvent = events[eventIndex];
            var result = new EventSuccessAndTiming(eventIndex, evaluatorEvent, tuning, mode);
            if (recordPerformances)
            {
                recordedPerformance.Add(new Dictionary<string, object>
                {
                    { "index", eventIndex }, { "success", result.Success },
                    { "timing_offset_ms", result.TimingOffset.HasValue ? (object)result.TimingOffset.Value.TotalMilliseconds : null },
                    { "mode", mode.ToString() }
                });
            }
            eventEvaluatedSubject.OnNext(result);
            eventTimingSubject.OnNext(new EventTiming(eventIndex, evaluatorEvent, mode));
        }

        /// <summary>The background salience at a note (its lowest bin, moved by offset bins).</summary>
        internal float NoiseAtNote(float[] noiseFloorEstimate, int noteIndex, int offset)
        {
            int bin = noteIndex * BinsPerNote + offset;
            if (bin < 0 || bin >= noiseFloorEstimate.Length)
                return 0f;
            return noiseFloorEstimate[bin];
        }

        /// <summary>Least mean note salience, after crosstalk, of a played note: low notes need more.</summary>
        internal static float MinimumNoteSalienceAfterCrosstalk(int midiNote)
        {
            return Mathf.Clamp(0.1f - 0.001f * (midiNote - 40), 0.02f, 0.1f);
        }

        /// <summary>Square-root compression of a salience, so that ratios of loud notes count less.</summary>
        internal static float CompressSalience(float salience)
        {
            return Mathf.Sqrt(Mathf.Max(salience, MathConstants.sqrtEpsilon));
        }

        /// <summary>
        /// Share of a frame's salience that singing (or playing) of the given note must reach to count
        /// as active: low notes need more, since the playback and the room leak more into them.
        /// </summary>
        internal static float SalienceRatioThresholdForMidi(float midi)
        {
            return Mathf.Clamp(0.6f - 0.005f * (midi - 48f), 0.3f, 0.6f);
        }

        #endregion

        public void Dispose()
        {
            eventEvaluatedSubject.OnCompleted();
            eventTimingSubject.OnCompleted();
            eventsResetSubject.OnCompleted();
            waitingSubject.OnCompleted();
            wrongWhileWaitingSubject.OnCompleted();
            feedbackGuiManager.Dispose();
            eventQueue.Dispose();
            singleNoteSubject.OnCompleted();
            stringLevelsSubject.OnCompleted();
            totalSuccessSubject.OnCompleted();
            rmsMinusCrosstalkSubject.OnCompleted();
            averageRmsSubject.OnCompleted();
            playbackDominatesSubject.OnCompleted();
        }
    }
}
