/// <summary>
/// Opens the assignments top menu page when the current profile is a student; for any other
/// profile, following the link does nothing.
/// </summary>
public class AssignmentsPath : DeepLinkPath
{
    public AssignmentsPath() { }
    public AssignmentsPath(string assignmentId) { AssignmentId = assignmentId; }

    public string AssignmentId { get; private set; }

    public override void Follow(string origin)
    {
        if (!SingletonBehaviour<ProfileManager>.Instance.Current.IsStudent) return;

        TopMenuPage<AssignmentsMenuPage>.Show();
    }
}
