/// <summary>
/// For student profiles only, opens profile settings and toggles the teachers list, as a teacher
/// invite does.
/// </summary>
public class TeacherFollower : Follower
{
    public TeacherFollower()
    {
    }

    public override void Follow()
    {
        if (!ProfileManager.Instance.Current.IsStudent)
        {
            return;
        }

        TopMenuPage<ProfileSettingsMenuPage>.Show();
        MenuPage<ProfileSettingsMenuPage>.Instance.TeachersList.ToggleExpandedState();
    }
}
