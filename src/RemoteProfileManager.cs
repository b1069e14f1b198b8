/*
 * Sends the whole preference dictionary as a single POST parameter to the profile preferences
 * endpoint. A failure is only logged, with no retry.
 */
using System.Collections.Generic;
using BestHTTP;

public class RemoteProfileManager : IProfileManager {
	public void SaveProfilePrefs(Dictionary<string,object> preferences)
	{
		var post = new ApiRequest("/profile/preferences", HTTPMethods.Post);
		post.AddParameter("preferences", preferences);
		post.Execute(OnSaveResponse);
	}

	private static void OnSaveResponse(ApiResponse rsp)
	{
		if (rsp.IsSuccess == false)
			rsp.LogIfNoOcurred(string.Format("Error when posting ProfilePrefs: {0}", rsp));
	}
}
