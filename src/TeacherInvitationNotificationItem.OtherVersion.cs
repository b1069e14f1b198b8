/*
 * Notification row for a teacher invitation, whose headline, stale mark, click and accept or
 * reject behavior follow the teacher's state in GroupManager. Populate reads three flags before
 * the base population runs, and WasRejectedOrRemoved is set from outside before Initialize.
 * Accepting or rejecting forwards the invite ID to GroupManager.
 */
using UnityEngine;

public class TeacherInvitationNotificationItem : NotificationItemWithChoice<P31LocalNotificationTypes.TeacherInvitation> {
    const string BaseHeadline = "<b>New teacher invitation</b>";

    bool teacherExists;
    bool teacherIsPending;
    bool teacherHasInstrument;
    public bool WasRejectedOrRemoved { get; set; }

    protected override void Populate() {
        teacherExists = GroupManager.Instance.HasTeacher(Notification.Data.TeacherId);
        // Pending requires both a known teacher and a pending invite with this ID.
        teacherIsPending = teacherExists && GroupManager.Instance.HasPendingInvite(Notification.Data.InviteId);
        teacherHasInstrument = teacherExists && GroupManager.Instance.HasTeacher(Notification.Data.TeacherId, Notification.Data.Instrument);

        base.Populate();

        // Only an invitation still pending stays fresh; every other state is marked stale.
        MarkAsStale(!teacherIsPending);
    }

    protected override string GetHeadline() {
        // A flagged repeat invitation always gets the rejected text; otherwise pending gives the
        // connect prompt and a connected instrument gives the connected text.
        if(!WasRejectedOrRemoved && (teacherIsPending || teacherHasInstrument)) {
            return string.Format(teacherIsPending ?
                    "{0}{1}\nConnect with <b>{2}</b> as your <b>{3}</b> teacher" :
                    "{0}{1}\nYou connected with <b>{2}</b> as your <b>{3}</b> teacher",
                    BaseHeadline, GetFormattedTimestamp(), Notification.Data.TeacherName, Notification.Data.Instrument.ToString().ToLower());
        } else {
            return string.Format("{0}{1}\n(<b>{2}</b> was rejected or removed as your <b>{3}</b> teacher)",
                    BaseHeadline, GetFormattedTimestamp(), Notification.Data.TeacherName, Notification.Data.Instrument.ToString().ToLower());
        }
    }

    public override void OnClick() {
        // Go straight to the teachers list in the profile settings
        if(!teacherIsPending && teacherHasInstrument) {
            base.OnClick();

            TopMenuPage<ProfileSettingsMenuPage>.Show();
            ProfileSettingsMenuPage.Instance.TeachersList.ToggleExpandedState();
        }
    }

    public override void OnChoiceMade(bool choice) {
        base.OnChoiceMade(choice);

        // Without an invite ID the error is logged and GroupManager is not called, after the base
        // choice handling has already run.
        if(Notification.Data.InviteId == null) {
            Debug.LogError("No invite ID in invitation related notification");
            return;
        }

        if(choice) {
            GroupManager.Instance.AcceptInvite(Notification.Data.InviteId);
        } else {
            GroupManager.Instance.RejectInvite(Notification.Data.InviteId);
        }
    }
}
