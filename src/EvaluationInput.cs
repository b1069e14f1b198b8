/*
 * Holds the shared settings for one evaluated play of a song and publishes the most recently built
 * set in Latest, so other code can read it without having it passed in. Latest is never null. The
 * static constructor and Reset fill it with an empty instance, and the public constructor replaces
 * it with itself once its fields are set.
 */
using Evaluation;
using System;

public class EvaluationInput
{
    public LoadedSongData LoadedSongData;
    public int[] TimeSectionIds;
    public bool StartInPracticeMode;
    public bool StartInMasteryMode;
    public bool UseGentleTimingTexts;
    public bool ShowTimingTexts = true;
    public bool ImportPreviewMode;
    public bool NoteDurationVisualisationEnabled;
    public bool IsBallBouncingBeforeSongDisabled;
    public PlayMode PlayMode;
    public Task Task;
    public int TransposeSemitones;
    public sbyte[] Tuning;
    /// <summary>
    /// Starts as an empty array, so instances made by the private constructor never expose a null
    /// Scenes.
    /// </summary>
    public AsyncScene[] Scenes = new AsyncScene[0];

    public static EvaluationInput Latest { get; private set; }

    /// <summary>The part played, when the play was of one part only (else null).</summary>
    public int? Part { get { return TimeSectionIds != null && TimeSectionIds.Length == 1 ? TimeSectionIds[0] : (int?)null; } }

    /// <summary>
    /// Runs before any static member is read, so Latest already holds an empty instance the first
    /// time anyone reads it.
    /// </summary>
    static EvaluationInput() {
      Latest = new EvaluationInput();
    }

    private EvaluationInput() {
    }

    /// <summary>
    /// This is all sort of common parameters needed by all the evaluators
    /// </summary>
    /// <param name="loadedSongData"></param>
    /// <param name="scenes"></param>
    /// <param name="tuning"></param>
    public EvaluationInput(LoadedSongData loadedSongData, AsyncScene[] scenes, sbyte[] tuning = null) {
        // Both checks run before any field or Latest is assigned, so a failed call leaves the
        // previous Latest in place.
        if (loadedSongData == null) {
            throw new ArgumentNullException("loadedSongData");
        }

        if (scenes == null) {
            throw new ArgumentNullException("scenes");
        }

        LoadedSongData = loadedSongData;
        Scenes = scenes;
        Task = MissionManager.CurrentTask;
        // With no tuning given, it falls back to the standard open strings of the profile's
        // instrument at the time of construction.
        Tuning = tuning ?? InstrumentEx.GetStandardOpenStringNotes(ProfileManager.CurrentInstrument);
        // Published last, so readers of Latest only see an instance whose fields are already
        // assigned.
        Latest = this;
    }

    public static void Reset() {
        Latest = new EvaluationInput();
    }
}
