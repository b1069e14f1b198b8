using UniRx;
using Drasaren.VectorToolsAPI;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Stored as a byte. rejectReasonCount must stay last, since it counts the reasons before it.
    /// </summary>
    public enum ExEventRejectReason : byte
    {
        none = 0,
        unClassified, // used to mark or legacy detection etc.
        tonality, // wrong tonality
        punch, // not enough punch
        micLevelAfterCrosstalk, // mic level after crostalk too low
        negPoints, // too much negative point in detection
        decayRate, // decay rate before onset too small
        firstChromaMissing, // missing required chroma (note) 1
        secondChromaMissing, // missing required chroma (note) 2
        thirdChromaMissing, // missing required chroma (note) 3
        fourthOrHigherChromaMissing, // missing required chroma (note) 4
        duration,
        rejectReasonCount
    }
    
    /// <summary>
    /// Signed byte with explicit values. Keep them stable if they are serialized.
    /// </summary>
    public enum ExerciseEventType : sbyte
    {
        undefined = (sbyte) 0, // Error state
        singleNote = (sbyte) 1, // Also called string in GUI. In midi thi means NOTE ON event.
        singleNoteWithBend = (sbyte) 2, // This is a midi event that is composition to both a bend and a note and they should be played in unison, we envision this future type as potentially instented as a way of piling different polyphonic notes onto a single music notation event.
        chord = (sbyte) 3, // Also called strumming in GUI
        percussive = (sbyte) 4, // This event is percussive and when aimed at a drum tileset
                               // and the detected event is of percusive voice, the exercise system is to
                               // play the right drum sound according to the mapping in the event.
        // Meta events: region starts and ends, titles, texts and cues; nothing is played on them.
        Arpeggio = (sbyte) 5,
        ArpeggioWithDiagram = (sbyte) 6,
        ClearArpeggio = (sbyte) 7,
        Strumming = (sbyte) 8,
        ArpeggioRegion = (sbyte) 9,
        StrummingRegion = (sbyte) 10,
        StrummingPatternRegion = (sbyte) 11,
        TITLE = (sbyte) 12,
        TextEvent = (sbyte) 13,
        Cue = (sbyte) 14,
        KEEP = (sbyte) 15, // a held (kept) note: sounds on, is not struck again
        HMPulloff = (sbyte) 16, // a hammer-on or pull-off: sounds without a strike
        NoDetect = (sbyte) 17, // shown but not evaluated
        Unassigned = (sbyte) 18,
        none = undefined,
        Note = singleNote,
        Chord = chord
    }
    
    /// <summary>
    /// timingEvaluated is the state in which strumming regions still decide chord success.
    /// </summary>
    public enum ExEventEvaluationStatus : byte
    {
        notEvaluated = 0,
        evaluated,
        timingEvaluated
    }
    
    /// <summary>
    /// count stays last and gives the number of reasons.
    /// </summary>
    public enum LatencyEstimateRejectReason : byte
    {
        none = 0,
        lowCorrelation = 1,
        tooLargeChangeInValue,
        timeToBecomeReliable,
        tooSmallValue,
        tooLargeValue,
        count
    }
    
    public enum ExpressionRejectReason : byte
    {
        none = 0,
        noteOnsetNotFound,
        expressionEndNotReached,
        pitchTrackBroken,
        garbageAfterExpressionEnd,
        releaseDurationTooShort,
        stuckInTailState,
        noteStartPathSalience,
        noteStartPoints,
        noteStartPunch,
        unClassified,
        /// <summary>
        /// Keep this last, since it counts the reasons before it.
        /// </summary>
        expressionRejectReasonCount
    }
    
    public enum ExpressionType : sbyte
    {
        none = 0,
        bend,
        bendHold,
        bendRelease,
        bendHoldRelease,
        preBendRelease,
        preBendHoldRelease,
        bendReleaseBendRelease,
        preBend
    }
}

namespace Drasaren.WelEvaluator
{
    using System;
    using UnityEngine;

    /// <summary>
    /// The evaluators' working record of one exercise event: what they measured on it (progress
    /// time, score, reject reason, levels, pitch deviation, the sung pitch) and whether it is done.
    /// The score is a percentage; 50 or more is a success.
    /// </summary>
    public class EvaluatorEvent : EvaluatorEventBase, ITimed
    {
        public const float SuccessScore = 50f;

        public EvaluatorEvent(ExerciseEvent exerciseEvent) : base(exerciseEvent)
        {
            Reset();
        }

        public override IFretsAndActions FretsAndActions => Event;

        public override ExerciseEventType Type => Event.Type;

        public TimeRange Time => Event.Time;
        public TimeSpan startTime => Event.Time.Start;
        public TimeSpan OnsetTime => Event.Time.Start;
        public TimeSpan Duration => Event.Time.Duration;
        public int pitchedStringCount => Event.GetPitchedStringCount();

        /// <summary>When the played event was found (input time); null until it is found.</summary>
        public TimeSpan? detectedOnsetTime;

        /// <summary>The found time, as the evaluators write it.</summary>
        public TimeSpan progress
        {
            get { return detectedOnsetTime ?? TimeSpan.Zero; }
            set { detectedOnsetTime = value; }
        }

        /// <summary>How far the played onset was from the score's onset; positive is late.</summary>
        public TimeSpan? TimeOffset => detectedOnsetTime.HasValue ? detectedOnsetTime.Value - OnsetTime : (TimeSpan?)null;

        public float resultPercent;
        public float score { get { return resultPercent; } set { resultPercent = value; } }

        public ExEventRejectReason exEventRejectReason;
        public ExEventRejectReason reason { get { return exEventRejectReason; } set { exEventRejectReason = value; } }
        public byte reasonCode;
        public byte rejectReasonCode { get { return reasonCode; } set { reasonCode = value; } }

        public ExEventEvaluationStatus status;
        public ExEventEvaluationStatus Status => status;
        public bool evaluationInProgress;
        public bool validatedForMic;

        public bool pluckSuccess => resultPercent >= SuccessScore;
        public bool pluckMiss => status != ExEventEvaluationStatus.notEvaluated && !pluckSuccess;

        public bool timingFeedbackAlreadyGiven;
        public TimeSpan? swipeDuration;
        public byte aggregates;

        public float loudness;
        public float micLevelAfterCrosstalk;
        public float totalLevel;
        public readonly float[] normalizedStringLevels = new float[6];
        public readonly float[] qualityByStringMaybe = new float[6];
        public sbyte pitchDeviationToNearest;
        public float detectionConfidence;
        public int framesRejectedSinceSearchingForBestMatch;
        public bool resultChanged;
        /// <summary>Which microphone's parameters apply (0: the device's own).</summary>
        public int safeMicID;
        /// <summary>Share of the mic level left after crosstalk, and the salience rise at the onset, when the note was found.</summary>
        public float crosstalkFreeRmsRatio;
        public float onsetSalienceRatio;
        /// <summary>The event belongs to the bend trainer, which bends up from the note without a score.</summary>
        public bool isBendTrainerEvent;
        /// <summary>How far (semitones) the strongest salience lay from the expected note when a recorded note failed.</summary>
        public float pitchOffsetSemitones;

        internal ExpressionEvaluation[] expressions;

        // chords in strumming and chord-chart regions
        /// <summary>The region whose evaluation this event belongs to, if any.</summary>
        internal ScoreRegionEvaluationData Allocator;
        /// <summary>The event repeats the previous chord (held over), so it is not struck again.</summary>
        public bool IsPrevEvent;
        /// <summary>The played chroma matched the chord.</summary>
        public bool MatchesChord;
        /// <summary>Chroma measured while the event was played, and the chroma of its chord.</summary>
        public readonly float[] Chroma = new float[6];
        public readonly float[] TargetChroma = new float[6];

        // singing: the voice evaluator's score is the event's score
        public float singingScore { get { return resultPercent; } set { resultPercent = value; } }
        public TimeSpan singingTime;
        public float extremumSungMidi;
        public float extremumActivity;
        public TimeSpan lastContinuousMatch;

        public void Reset()
        {
            detectedOnsetTime = null;
            resultPercent = 0f;
            exEventRejectReason = ExEventRejectReason.none;
            reasonCode = 0;
            status = ExEventEvaluationStatus.notEvaluated;
            evaluationInProgress = false;
            validatedForMic = false;
            timingFeedbackAlreadyGiven = false;
            swipeDuration = null;
            aggregates = 0;
            loudness = 0f;
            micLevelAfterCrosstalk = 0f;
            totalLevel = 0f;
            Array.Clear(normalizedStringLevels, 0, normalizedStringLevels.Length);
            Array.Clear(qualityByStringMaybe, 0, qualityByStringMaybe.Length);
            pitchDeviationToNearest = 0;
            detectionConfidence = 0f;
            framesRejectedSinceSearchingForBestMatch = 0;
            resultChanged = false;
            crosstalkFreeRmsRatio = 0f;
            onsetSalienceRatio = 0f;
            pitchOffsetSemitones = 0f;
            singingTime = TimeSpan.Zero;
            extremumSungMidi = 0f;
            extremumActivity = 0f;
            lastContinuousMatch = TimeSpan.Zero;
            expressions = null;
            MatchesChord = false;
            Array.Clear(Chroma, 0, Chroma.Length);
            if (Event != null && Event.Expressions.HasValue)
            {
                expressions = new ExpressionEvaluation[Event.Expressions.Value.Length];
                for (int i = 0; i < expressions.Length; i++)
                {
                    var expression = Event.Expressions.Value[i];
                    if (expression.IsValid)
                        expressions[i] = new ExpressionEvaluation(expression.Type, expression.MidiExtent);
                }
            }
        }

        /// <summary>Forgets the result to evaluate the event again; the bend trainer keeps its expressions' progress.</summary>
        public void resetEvaluation(bool bendTrainer)
        {
            detectedOnsetTime = null;
            resultPercent = 0f;
            exEventRejectReason = ExEventRejectReason.none;
            reasonCode = 0;
            status = ExEventEvaluationStatus.notEvaluated;
            framesRejectedSinceSearchingForBestMatch = 0;
            Array.Clear(qualityByStringMaybe, 0, qualityByStringMaybe.Length);
            if (!bendTrainer && expressions != null)
                foreach (var expression in expressions)
                    if (expression != null)
                        expression.Reset();
        }

        /// <summary>The string of a single-note event (its only pitched string), or -1.</summary>
        public int getSingleNoteActiveStringId()
        {
            if (Event == null || pitchedStringCount != 1)
                return -1;
            return Event.GetFirstPitchedStringIndex() ?? -1;
        }

        /// <summary>The MIDI note of a single-note event on the given open strings, or -1.</summary>
        public sbyte getSingleNoteMIDIValue(sbyte[] openStringPitches)
        {
            int stringId = getSingleNoteActiveStringId();
            if (stringId < 0)
                return -1;
            return (sbyte)(openStringPitches[stringId] + Event.Frets[stringId]);
        }

        /// <summary>Marks the event as being evaluated (true) or as evaluated (false).</summary>
        public void SetEventProgress(bool inProgress)
        {
            evaluationInProgress = inProgress;
            if (!inProgress)
                status = ExEventEvaluationStatus.evaluated;
        }

        public void SetEvaluationInProgress(bool inProgress)
        {
            SetEventProgress(inProgress);
        }

        public void SetValidatedForMic(bool validated)
        {
            validatedForMic = validated;
        }

        /// <summary>Records that the result of the active string has changed (or is now final).</summary>
        public void resultByActiveStringHaveChanged(bool stillInProgress)
        {
            resultChanged = true;
            SetEventProgress(stillInProgress);
        }

        public void LogInfo(bool verbose)
        {
            if (verbose || exEventRejectReason != ExEventRejectReason.none)
                Debug.Log("event at " + OnsetTime + ": " + resultPercent + "% " + exEventRejectReason);
        }
    }
}
