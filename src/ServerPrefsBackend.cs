/*
 * Sends the preferences map as one parameter in a POST to the profile preferences endpoint.
 * OnPrefsSaved handles the response when the request finishes and only logs a failure.
 */
using System.Collections.Generic;
using BestHTTP;

public class ServerPrefsBackend : IProfileManager
{
	public void SaveProfilePrefs(Dictionary<string, object> preferences)
	{
		ApiRequest api = new ApiRequest(
			"/profile/preferences",
			HTTPMethods.Post,
			null, 
			true);
		
		api.AddParameter("preferences", preferences);

		// Failures are only reported; nothing retries and local values stay.
		api.Execute(OnPrefsSaved);
	}

	private static void OnPrefsSaved(ApiResponse response)
	{
		if (!response.IsSuccess)
		{
			response.LogIfNoOcurred(string.Format("Error when posting ProfilePrefs: {0}", response));
		}
	}
}
