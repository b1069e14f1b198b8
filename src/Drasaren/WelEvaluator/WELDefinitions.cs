/*
 * Enumerations for bend evaluation modes, overall evaluation modes, peak and level features, and
 * the phases of a bend.
 */
using Drasaren.VectorToolsAPI;
using System.Xml.Serialization;

namespace Drasaren.WelEvaluator
{
    public enum BendEvaluationMode
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 names no mode.
        /// </summary>
        performingExercise = 1,
        bendTrainer = 2
    }

    public enum EvaluationMode
    {
        performingExercise = 0,
        waitForNote = 1,
        duringMetering = 2, // counting in: the song has not started yet
        playingRecording = 3, // evaluating a recorded take, not live input
        /// <summary>
        /// An alias: synchronisedWithSong and performingExercise are both 0.
        /// </summary>
        synchronisedWithSong = performingExercise
    }

    enum PeakAndLevelFeature
    {
        nDiffSals,
        nStepSals,
        chordPunches,
        onsetStrength,
        diffSals,
        maxDiffSal,
        chordPunchesWithoutStrumSimultTolerance
    }

    enum BendPhase
    {
        bendStart,
        upTransition,
        bendGoal,
        bendGoalTail,
        downTransition,
        releaseGoal,
        releaseGoalTail,
        preBendStart
    }

}
