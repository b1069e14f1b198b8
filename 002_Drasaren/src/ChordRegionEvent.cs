using Drasaren.WelEvaluator;

/// <summary>
/// Copies the beat that opens the region and retypes it as the region's exercise type.
/// </summary>
internal class ChordRegionEvent : DZMQKcf
{
    public ChordRegionEvent(DZMQKcf sourceEvent, ExerciseEventType regionType)
        : base(sourceEvent)
    {
        type = regionType;
    }

    public ExerciseEvent RegionExerciseEvent { get; set; }
}
