namespace ContentTest
{
	/// <summary>
	/// Base of the content-test tool's sign-in service (APIService); its users call none of its members.
	/// </summary>
	public abstract class ApiServiceBase
	{
	}
}
