/// <summary>
/// Routes a profile link by its single value. "follower" and "followers" open the follower page,
/// and "following", "followee" and "followees" open the following page. "activity" opens the
/// activity page with the origin. Anything else, no value included, goes to the public profile
/// access check as a profile ID, with deep link as the source.
/// </summary>
public class ProfilePath : DeepLinkPath
{
    public ProfilePath() { }
    public ProfilePath(string profileIdOrSectionKey) { ProfileIdOrSectionKey = profileIdOrSectionKey; }

    public string ProfileIdOrSectionKey { get; private set; }

    public override void Follow(string origin)
    {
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
                ProfileActivityMenuPage.Show(origin);
                break;
            default:
                PublicProfileAccessControl.TryShowUserProfile(ProfileIdOrSectionKey, Analytics.Source.DeepLink);
                break;
        }
    }
}
