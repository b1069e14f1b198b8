/// <summary>
/// Opens the profile activity top menu page and ignores the origin.
/// </summary>
public class DailyGoalPath : DeepLinkPath
{
    public override void Follow(string origin) => TopMenuPage<ProfileActivityMenuPage>.Show();
}
