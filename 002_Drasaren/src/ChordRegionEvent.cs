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
}
