/// <summary>
/// Whose scores a song's leaderboard lists: every player's, the player's friends', or those of
/// players at the player's level. The server path takes the lowercase name.
/// </summary>
public enum LeaderboardType
{
    Global,
    Friends,
    MyLevel
}
