/// <summary>
/// Opens the settings page named by the section key, with game settings as the fallback for a bare
/// path or any unknown key.
/// </summary>
public class SettingsFollower : Follower
{
    public SettingsFollower()
    {
        // A bare settings path has no parameter, so this default selects the game page.
        SectionKey = "game";
    }

    public SettingsFollower(string sectionKey)
    {
        SectionKey = sectionKey;
    }

    public string SectionKey { get; private set; }

    public override void Follow()
    {
        switch (SectionKey)
        {
            case "profile":
                TopMenuPage<ProfileSettingsMenuPage>.Show();
                break;

            case "notifications":
                TopMenuPage<NotificationsSettingsMenuPage>.Show();
                break;

            case "support":
                TopMenuPage<SupportMenuPage>.Show();
                break;

            case "game":
            default:
                TopMenuPage<GameSettingsMenuPage>.Show();
                break;
        }
    }
}
