using System.Collections.Generic;
using BestHTTP;

public class ServerPrefsBackend : eedHcBA
{
	public void SaveProfilePrefs(Dictionary<string, object> preferences)
	{
		FcMAUWB api = new FcMAUWB(
			"/profile/preferences",
			HTTPMethods.Post,
			null, 
			true);
		
		api.VTWTFDB("preferences", preferences);

		// Failures are only reported; nothing retries and local values stay.
		api.Execute(OnPrefsSaved);
	}

	private static void OnPrefsSaved(ESeTfQB response)
	{
		if (!response.IsSuccess)
		{
			response.OWNQaRA(string.Format("Error when posting ProfilePrefs: {0}", response));
		}
	}
}
