/// <summary>
/// Something the player can rate (a song, a lesson, a task): its id for the rating API (null where
/// the item has none) and its rating data.
/// </summary>
public interface IRateable
{
    string RateableId { get; }
    RatingMeta MetaData { get; }
}
