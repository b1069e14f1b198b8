using System;

/// <summary>
/// Tells listeners whether the collection a page has just opened is public or private, so that
/// views outside the page (privacy icons, share options) can follow it.
/// </summary>
public static class CollectionUtilities
{
	/// <summary>Raised with the opened collection; its Public flag holds the privacy.</summary>
	public static event Action<CollectionDetails> GetPrivacyOfCollection;

	public static void InvokeGetPrivacyOfCollectionEvent(CollectionDetails collection)
	{
		if (GetPrivacyOfCollection != null && collection != null)
		{
			GetPrivacyOfCollection(collection);
		}
	}
}
