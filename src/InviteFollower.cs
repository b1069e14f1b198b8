/// <summary>
/// For a teacher invite, opens profile settings and toggles the teachers list there; other invite
/// types do nothing.
/// </summary>
public class InviteFollower : Follower
{
    public enum InviteType
    {
        Undefined = 0,
        Teacher
    }

    public InviteFollower(string inviteType)
    {
        TypeOfInvite = inviteType.ToEnum(InviteType.Undefined);
    }

    public InviteType TypeOfInvite { get; private set; }
    
    public override void Follow()
    {
        switch (TypeOfInvite)
        {
            case InviteType.Teacher:
                TopMenuPage<ProfileSettingsMenuPage>.Show();
                // This toggles rather than expands, so the list's previous state decides the
                // result.
                MenuPage<ProfileSettingsMenuPage>.Instance.TeachersList.ToggleExpandedState();
                break;
        }
    }
}
