namespace ContentTest
{
	/// <summary>
	/// The game's servers the content-test tool can work against (PrivarenApi's address table).
	/// </summary>
	public enum ApiType
	{
		Staging,
		Production
	}
}
