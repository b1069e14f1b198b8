/// <summary>
/// Opens follower, following or activity pages for section keys, and otherwise hands the value to
/// the public profile check as a user id.
/// </summary>
public class ProfileFollower : Follower
{
    public ProfileFollower()
    {
    }

    public ProfileFollower(string profileIdOrSectionKey)
    {
        ProfileIdOrSectionKey = profileIdOrSectionKey;
    }

    public string ProfileIdOrSectionKey { get; private set; }

    public override void Follow()
    {
        // A bare profile path leaves the key null; it reaches the default case and is passed on
        // unchanged.
        switch (ProfileIdOrSectionKey)
        {
            case "follower":
            case "followers":
                TopMenuPage<FollowerMenuPage>.Show();
                break;

            case "following":
            case "followee":
            case "followees":
                TopMenuPage<FollowingMenuPage>.Show();
                break;

            case "activity":
                // Same choice as DailyGoalFollower: the activity page only when ActiveWeeks is
                // set.
                if (StatisticsManager.PlayingStatistics.ActiveWeeks)
                {
                    TopMenuPage<ProfileActivityMenuPage>.Show();
                }
                else
                {
                    TopMenuPage<DailyGoalMenuPage>.Show();
                }
                break;

            default:
                PublicProfileAccessControl.TryShowUserProfile(ProfileIdOrSectionKey, AccessAvenue.DeepLink);
                break;
        }
    }
}
