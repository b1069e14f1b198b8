namespace ContentTest
{
	/// <summary>
	/// Takes a loaded piece of content over to play it.
	/// </summary>
	public interface IContentConsumer
	{
		void Consume(LoadedContent exercise);
	}
}
