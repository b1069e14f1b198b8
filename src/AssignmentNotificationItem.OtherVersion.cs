/// <summary>
/// Shows a new-assignment notification whose headline adds the assignment's title; clicking opens
/// the assignments menu page and expands that assignment.
/// </summary>
public class AssignmentNotificationItem : NotificationItem<AssignmentNotification> {
    private const string BaseHeadline = "<b>New assignment</b>";

    private Assignment assignment;

    protected override void Populate() {
        // The assignment is looked up before base.Populate, because the base builds the headline
        // through GetHeadline, which reads assignment.Title.
        assignment = AssignmentsManager.Instance.GetAssignmentById(Notification.Data.AssignmentId);
        base.Populate();
    }

    protected override string GetHeadline() {
        return BaseHeadline + GetFormattedTimestamp() + "\n" + assignment.Title;
    }

    public override void OnClick() {
        base.OnClick();
        AssignmentsMenuPage.Show();
        AssignmentsMenuPage.Instance.AssignmentsListView.ExpandById(Notification.Data.AssignmentId);
    }
}
