/// <summary>
/// Notification row for a new assignment, headlined with the timestamp and the assignment's title.
/// Populate fetches the assignment before the base call, because the base builds the headline from
/// it. Clicking opens the assignments page with that assignment expanded.
/// </summary>
public class AssignmentNotificationItem : NotificationItem<AssignmentData>
{
    private const string BaseHeadline = "<b>New assignment</b>";

    private Assignment assignment;

    protected override void Populate()
    {
        assignment = SingletonBehaviour<AssignmentsManager>.Instance.GetAssignment(Notification.Data.AssignmentId);
        base.Populate();
    }

    protected override string GetHeadline()
    {
        return BaseHeadline + GetFormattedTimestamp() + "\n" + assignment.Title;
    }

    public override void OnClick()
    {
        base.OnClick();

        TopMenuPage<AssignmentsMenuPage>.Show();

        MenuPage<AssignmentsMenuPage>.Instance.AssignmentsListView.ExpandById(Notification.Data.AssignmentId);
    }
}
