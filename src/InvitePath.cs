/// <summary>
/// Converts the invite type to an enum with Undefined as the fallback. For Teacher it opens profile
/// settings and toggles the expanded state of the teachers list, and any other type does nothing.
/// </summary>
public class InvitePath : DeepLinkPath
{
    public InvitePath(string inviteType)
    {
        TypeOfInvite = inviteType.ToEnum(InviteType.Undefined);
    }

    public InviteType TypeOfInvite { get; private set; }

    public override void Follow(string origin)
    {
        switch (TypeOfInvite)
        {
            case InviteType.Teacher:
                TopMenuPage<ProfileSettingsMenuPage>.Show();
                MenuPage<ProfileSettingsMenuPage>.Instance.TeachersList.ToggleExpandedState();
                break;
        }
    }

    public enum InviteType
    {
        Undefined, Teacher
    }
}
