/// <summary>
/// A piece of the player's progress that the profile keeps (a task): its id, under which the
/// profile stores its progress and ratings.
/// </summary>
public interface IProfileProperty
{
    string RateableId { get; }
}
