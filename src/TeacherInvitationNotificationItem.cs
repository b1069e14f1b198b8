/// <summary>
/// Row for a teacher invitation with accept and refuse buttons. Populate asks the teachers manager
/// whether the teacher exists, whether the invite is pending and whether the teacher has the
/// instrument, builds the headline from those answers, and then marks the row stale unless the
/// invite is pending. The headline offers the connection while pending, confirms it once the
/// teacher has the instrument, and otherwise, or when WasRejectedOrRemoved is set, reports
/// rejection or removal. Clicking opens the teacher list only for a connected, non-pending teacher.
/// A choice marks the row stale, then accepts or refuses the invite unless its ID is null.
/// </summary>
public class TeacherInvitationNotificationItem : NotificationItemWithChoice<TeacherInvitationData>
{
    public bool WasRejectedOrRemoved { get; set; }

    private const string BaseHeadline = "<b>New teacher invitation</b>";

    private bool teacherExists;
    private bool teacherIsPending;
    private bool teacherHasInstrument;

    protected override void Populate()
    {
        teacherExists = SingletonBehaviour<TeachersManager>.Instance.Exists(Notification.Data.TeacherId);
        teacherIsPending = teacherExists && SingletonBehaviour<TeachersManager>.Instance.IsPending(Notification.Data.InviteId);
        teacherHasInstrument = teacherExists && SingletonBehaviour<TeachersManager>.Instance.TeacherHasInstrument(Notification.Data.TeacherId, Notification.Data.Instrument);
        base.Populate();

        MarkAsStale(!teacherIsPending);
    }

    protected override string GetHeadline()
    {
        if (!WasRejectedOrRemoved && (teacherIsPending || teacherHasInstrument))
        {
            return string.Format(
                teacherIsPending ?
                    "{0}{1}\nConnect with <b>{2}</b> as your <b>{3}</b> teacher" :
                    "{0}{1}\nYou connected with <b>{2}</b> as your <b>{3}</b> teacher",
                BaseHeadline,
                GetFormattedTimestamp(),
                Notification.Data.TeacherName,
                Notification.Data.Instrument.ToString().ToLower());
        }
        else
        {
            return string.Format(
                "{0}{1}\n(<b>{2}</b> was rejected or removed as your <b>{3}</b> teacher)",
                BaseHeadline,
                GetFormattedTimestamp(),
                Notification.Data.TeacherName,
                Notification.Data.Instrument.ToString().ToLower());
        }
    }

    public override void OnClick()
    {
        if (!teacherIsPending && teacherHasInstrument)
        {
            base.OnClick();
            TopMenuPage<ProfileSettingsMenuPage>.Show();
            MenuPage<ProfileSettingsMenuPage>.Instance.TeachersList.ToggleExpandedState();
        }
    }

    public override void OnChoiceMade(bool accepted)
    {
        base.OnChoiceMade(accepted);

        if (Notification.Data.InviteId == null)
        {
            UnityEngine.Debug.LogError("No invite ID in invitation related notification");
            return;
        }

        if (accepted)
        {
            SingletonBehaviour<TeachersManager>.Instance.AcceptInvite(Notification.Data.InviteId);
        }
        else
        {
            SingletonBehaviour<TeachersManager>.Instance.RefuseInvite(Notification.Data.InviteId);
        }
    }
}
