/// <summary>The badge a mission shows once all its tasks are done: gold with 4 stars on every song, silver with at least 3.</summary>
public enum MissionBadge
{
    None,
    Silver,
    Gold,
}
