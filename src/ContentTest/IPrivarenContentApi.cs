using UniRx;

namespace ContentTest
{
	/// <summary>
	/// Loads a piece of content from the files the user picked (PrivarenContentApi).
	/// </summary>
	public interface IPrivarenContentApi
	{
		IObservable<LoadedContent> LoadContent(UserSelectedContentSources files);

		/// <summary>
		/// Loads the last loaded content again from its files.
		/// </summary>
		IObservable<LoadedContent> ReloadContent();
	}
}
