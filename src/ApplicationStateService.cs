/// <summary>
/// The app-wide service for the application's state, one for the whole app (ProjectContext); the
/// kept files call none of its members yet.
/// </summary>
public class ApplicationStateService
{
}
