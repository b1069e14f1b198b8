/// <summary>
/// Dispatches blocks of the user's input (touch and keys) app-wide, one for the whole app
/// (ProjectContext); the kept files call none of its members yet.
/// </summary>
public class UserInputBlockDispatcher
{
}
