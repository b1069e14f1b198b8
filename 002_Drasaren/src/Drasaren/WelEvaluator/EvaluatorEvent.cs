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
        percussive = (sbyte) 4 // This event is percussive and when aimed at a drum tileset
                               // and the detected event is of percusive voice, the exercise system is to
                               // play the right drum sound according to the mapping in the event.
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
