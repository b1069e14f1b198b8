/// <summary>
/// Base of the models that the game's API returns as JSON.
/// </summary>
public abstract class ApiModel
{
}
