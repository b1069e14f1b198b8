/*
 * Shows a notification for an assignment that is looked up by id when the row is populated. If the
 * assignment is not found, the row reads "Completed" and a click gets only the base handling.
 * Otherwise a click opens the assignments page with that assignment expanded.
 */
using BridaNor.Assignments;
using BridaNor.Navigation;
using BridaNor.UI.MenusAndOverlays.MenuPages;

public class AssignmentNotificationContent : NotificationContent<AssignmentNotification>
{
    private const string BaseHeadline = "<b>New assignment</b>";
    private Assignment assignment;


    protected override void Populate()
    {
        // This must run before base.Populate, because base.Populate calls GetHeadline, which reads
        // this field.
        assignment = AssignmentsManager.Instance.GetAssignment(Notification.Data.AssignmentId);
        base.Populate();
    }

    protected override string GetHeadline()
    {
        return BaseHeadline + GetFormattedTimestamp() + "\n" +
            (assignment == null ? "Completed" : assignment.Title);
    }

    public override void OnClick()
    {
        base.OnClick();

        if (assignment == null)
        {
            return;
        }

        SimpleMenuPageBase<AssignmentsMenuPage>.Show();
        MenuPage<AssignmentsMenuPage>.Instance.AssignmentsListView.ExpandById(Notification.Data.AssignmentId);
    }
}
