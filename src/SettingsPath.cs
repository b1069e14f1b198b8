/// <summary>
/// Opens a settings page by section key. "profile", "notifications" and "support" each open their
/// own page, while "game", which is the parameterless default, and any unknown key open the game
/// settings page.
/// </summary>
public class SettingsPath : DeepLinkPath
{
    public SettingsPath()                     { SectionKey = "game"; }
    public SettingsPath(string sectionKey)       { SectionKey = sectionKey; }

    public string SectionKey { get; private set; }

    public override void Follow(string origin)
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
