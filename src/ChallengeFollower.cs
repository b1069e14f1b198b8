/// <summary>
/// Routes a challenge link. The keys history and current open their pages directly, and any other
/// value is fetched as a challenge id, optionally with a song to load after it.
/// </summary>
public class ChallengeFollower : Follower
{
    /// <summary>
    /// A bare challenge path yields no parameters, so this constructor makes it open the current
    /// challenge.
    /// </summary>
    public ChallengeFollower()
    {
        ChallengeKeyOrId = "current";
    }

    public ChallengeFollower(string challengeKeyOrId)
    {
        ChallengeKeyOrId = challengeKeyOrId;
    }
    
    public ChallengeFollower(string challengeKeyOrId, string songId)
    {
        ChallengeKeyOrId = challengeKeyOrId;
        SongId = songId;
    }

    public string ChallengeKeyOrId { get; private set; }
    public string SongId { get; private set; }
    public WeeklyChallenge Challenge { get; private set; }

    public override void Follow()
    {
        switch (ChallengeKeyOrId)
        {
            case "history":
                TopMenuPage<ChallengeHistoryMenuPage>.Show();
                break;

            case "current":
                CurrentChallengeMenuPage.Show();
                break;

            default:
                LoadChallenge(ChallengeKeyOrId, SongId);
                break;
        }
    }

    protected override void OnGetChallengeFinished(WeeklyChallenge challenge, string songId = null)
    {
        base.OnGetChallengeFinished(challenge, songId);
        // Stored after the base handler has run, so ResumeChallenge can replay it once a pending
        // instrument switch completes.
        Challenge = challenge;
    }
}
