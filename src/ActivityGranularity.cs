/// <summary>How the activity graph groups the player's activity: by day or by week (the selector's index).</summary>
public enum ActivityGranularity
{
    Daily,
    Weekly,
}
