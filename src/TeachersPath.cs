/// <summary>
/// Opens profile settings and toggles the teachers list, but only when the current profile is a
/// student.
/// </summary>
public class TeachersPath : DeepLinkPath
{
    public override void Follow(string origin)
    {
        if (!SingletonBehaviour<ProfileManager>.Instance.Current.IsStudent) return;

        TopMenuPage<ProfileSettingsMenuPage>.Show();
        MenuPage<ProfileSettingsMenuPage>.Instance.TeachersList.ToggleExpandedState();
    }
}
