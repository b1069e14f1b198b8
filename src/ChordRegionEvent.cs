using Drasaren.WelEvaluator;

/// <summary>
/// Copies the beat that opens the region and retypes it as the region's exercise type.
/// </summary>
internal class ChordRegionEvent : ExerciseEventBase
{
    public ChordRegionEvent(ExerciseEventBase sourceEvent, ExerciseEventType regionType)
        : base(sourceEvent)
    {
        type = regionType;
    }

    public ExerciseEvent RegionExerciseEvent { get; set; }

    /// <summary>Set once the region was emitted with its first beat: later emissions only add the beats' data.</summary>
    public bool eventsAreDataOnly;

    /// <summary>The vibrato levels met on the region's beats.</summary>
    public VibratoLevelForEvents VibratoLevels;

    /// <summary>The expressions (bends, one slot a string; null where none) of each beat inside the region.</summary>
    public readonly System.Collections.Generic.List<ExerciseEvent.Expression[]> ContainedEventExpressions = new System.Collections.Generic.List<ExerciseEvent.Expression[]>();
}
