
/// <summary>
/// Base for navigation targets; Destination is fixed at construction, and each subclass passes its
/// own DeepLinkDestination value.
/// </summary>
public class NavigationNode
{
    public NavigationNode(DeepLinkDestination destination)
    {
        Destination = destination;
    }

    public DeepLinkDestination Destination { get; private set; }
}

public class MissionNavigationNode : NavigationNode
{
    /// <summary>
    /// Chains to the two-argument constructor, so a node made from a mission id alone has a null
    /// TaskId; both constructors set Destination to Mission.
    /// </summary>
    public MissionNavigationNode(string missionId) : this( missionId, (string)null)
	{
    }

    public MissionNavigationNode(string missionId, string taskId) : base(DeepLinkDestination.Mission)
    {
        MissionId = missionId;
        TaskId = taskId;
    }

    public string MissionId { get; private set; }
    public string TaskId { get; private set; }
}

public class ChallengeNavigationNode : NavigationNode
{
    /// <summary>
    /// Stores the challenge and song id as passed, with no null checks, so code reading Challenge
    /// or SongId must handle null itself.
    /// </summary>
    public ChallengeNavigationNode(WeeklyChallenge challenge, string songId) : base (DeepLinkDestination.Challenge)
    {
        Challenge = challenge;
        SongId = songId;
    }

    public WeeklyChallenge Challenge { get; private set; }
    public string SongId { get; private set; }
}

public class SongNavigationNode : NavigationNode
{
    /// <summary>
    /// Keeps the song reference as given; Destination is always Song for this type.
    /// </summary>
    public SongNavigationNode(Song song) : base(DeepLinkDestination.Song)
    {
        Song = song;
    }

    public Song Song { get; private set; }
}
