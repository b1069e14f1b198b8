/// <summary>
/// Routes a challenge link by its key. An empty key only logs a warning, "history" opens the
/// challenge history, and "current" (the parameterless default) opens the current challenge page.
/// Any other value is loaded as a challenge ID. The fetched challenge is kept in Challenge after
/// the base handling, so a base-class instrument switch can later resume from this path's Challenge
/// and SongId.
/// </summary>
public class ChallengePath : DeepLinkPath
{
    public ChallengePath()                { ChallengeKeyOrId = "current"; }
    public ChallengePath(string challengeKeyOrId)  { ChallengeKeyOrId = challengeKeyOrId; }
    public ChallengePath(string challengeKeyOrId, string songId) 
    {
        ChallengeKeyOrId = challengeKeyOrId;
        SongId = songId;
    }

    public string ChallengeKeyOrId { get; private set; }
    public string SongId { get; private set; }

    public WeeklyChallenge Challenge { get; private set; }

    public override void Follow(string origin)
    {
        if (string.IsNullOrEmpty(ChallengeKeyOrId))
        {
            Log.Warning("No challenge key or ID to follow.");
            return;
        }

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

        Challenge = challenge;
    }
}
