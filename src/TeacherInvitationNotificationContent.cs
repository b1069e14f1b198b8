/*
 * Shows a teacher invitation whose state is read from the invites manager when the row is
 * populated. Pending invites keep their accept and refuse buttons; all other invites are marked
 * read and stale at once. The headline wording follows that state, and a click opens the teachers
 * list only for a connected teacher.
 */
using BridaNor.Persistence.INVITES;
using BridaNor.Session;
using BridaNor.UI.MenusAndOverlays.MenuPages;
using UnityEngine;

public class TeacherInvitationNotificationContent : NotificationContentWithChoice<TeacherInvitationNotification>
{
    private const string BaseHeadline = "<b>New teacher invitation</b>";
    private bool teacherIsPending;
    private bool teacherHasInstrument;


    protected override void Populate()
    {
        // Both flags must be set before base.Populate, because it calls GetHeadline, which reads
        // them.
        teacherIsPending = InvitesManager.Instance.IsInvitePending(Notification.Data.InviteId);
        teacherHasInstrument = InvitesManager.Instance.HasTeacherForInstrument(Notification.Data.TeacherId, Notification.Data.Instrument);

        base.Populate();

        // A non-pending invite is marked read, greyed and stripped of its choice buttons each time
        // the row is populated.
        MarkAsStale(!teacherIsPending);
    }

    protected override string GetHeadline()
    {
        string headline;

        if (teacherIsPending)
        {
            headline = "{0}{1}\nConnect with <b>{2}</b> as your <b>{3}</b> teacher";
        }
        else if (teacherHasInstrument)
        {
            headline = "{0}{1}\nYou connected with <b>{2}</b> as your <b>{3}</b> teacher";
        }
        else
        {
            headline = "{0}{1}\n(<b>{2}</b> was rejected or removed as your <b>{3}</b> teacher)";
        }

        return string.Format(headline, BaseHeadline, GetFormattedTimestamp(), Notification.Data.TeacherName,
            Notification.Data.Instrument.ToString().ToLower());
    }

    public override void OnClick()
    {
        // For pending or unconnected invites a click does nothing, and it does not even mark the
        // row read.
        if (!teacherIsPending && teacherHasInstrument)
        {
            base.OnClick();

            SimpleMenuPageBase<ProfileSettingsMenuPage>.Show();
            MenuPage<ProfileSettingsMenuPage>.Instance.TeachersList.ToggleExpandedState();
        }
    }

    public override void OnChoiceMade(bool chosen)
    {
        // The row goes stale before the id check, so it is greyed even when there is no invite id.
        base.OnChoiceMade(chosen);

        if (Notification.Data.InviteId == null)
        {
            Debug.LogError("No invite ID in invitation related notification");
            return;
        }

        if (chosen)
        {
            InvitesManager.Instance.AcceptInvite(Notification.Data.InviteId);
        }
        else
        {
            InvitesManager.Instance.DeclineInvite(Notification.Data.InviteId);
        }
    }
}
