/// <summary>
/// A type whose state can be loaded again by calling Reload.
/// </summary>
public interface IReloadable
{
	void Reload();
}
