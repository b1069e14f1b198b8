/// <summary>
/// Opens the assignments page when followed, but only for a profile flagged as a student; for
/// anyone else it does nothing.
/// </summary>
public class AssignmentFollower : Follower
{
    public AssignmentFollower()
    {
    }

    public AssignmentFollower(string assignmentId)
    {
        AssignmentId = assignmentId;
    }

    public string AssignmentId { get; private set; }

    public override void Follow()
    {
        if (!ProfileManager.Instance.Current.IsStudent)
        {
            return;
        }

        TopMenuPage<AssignmentsMenuPage>.Show();
    }
}
