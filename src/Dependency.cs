using System.Collections.Generic;

/// <summary>
/// NotificationsManager's record of one dependency: its fetch state and the notifications held
/// until it is ready.
/// </summary>
public class Dependency
{
    public enum State
    {
        NotFetched,
        CurrentlyFetching,
        Ready,
        Failed
    }

    public State CurrentState { get; set; }

    public List<Notification> Stack { get; private set; }

    public Dependency()
    {
        CurrentState = State.NotFetched;
        Stack = new List<Notification>();
    }

    public void AddToStack(Notification notification)
    {
        Stack.Add(notification);
    }

    public void Flush()
    {
        Stack.Clear();
    }
}
