/// <summary>
/// Ordering choices for aligned segments: none, descending goodness, or ascending audio time.
/// </summary>
public enum SortOrderOfAlignedSegments
{
    none,
    descendingGoodness,
    ascendingAudioTime
}
