namespace ContentTest
{
	/// <summary>
	/// Base of the content-test tool's API selection (PrivarenApi); its users call none of its members.
	/// </summary>
	public abstract class BackgroundEventHandler
	{
	}
}
