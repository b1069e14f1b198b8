/*
 * Posts a latency measurement's encoded impulse response to the API as a round-trip DSP
 * measurement. The request carries the response as a named data file, its scaler as data, and
 * session data built from the latency manager's keys. The optional callback receives the API
 * response.
 */
using System;
using BestHTTP;

public static class LatencyHTTPHelpers
{
	public static void UploadImpulseResponse(this LatencyMeasurement.Result result, Action<ApiResponse> callback = null)
	{
		const string impulseResponseName = "impulseResponse";

		var dataFiles = new[] {
			new DictionaryData(false) {
				{ "name", impulseResponseName },
				{ "data", result.EncodedImpulseResponse },
			},
		};

		var impulseResponseData = new DictionaryData(false) {
			{ "impulseResponseScaler", result.ImpulseResponseScaler },
		};
		var session = GetSessionData();

		var request = new ApiRequest("/session/measurement/dsp", HTTPMethods.Post, null, true);
		request.AddParameter("type", "RoundtripImpulseResponse");
		request.AddParameter("data", impulseResponseData);
		request.AddParameter("data_files", dataFiles);
		request.AddParameter("session", session);
		request.Execute(callback);
	}

	static DictionaryData GetSessionData()
	{
		var profileData = new DictionaryData(false);
		LatencyManager.GetAllKeys(profileData);

		ProfileManager p = ProfileManager.Instance;
		// Username and email are added only when a profile manager and a current profile exist;
		// otherwise the session holds just the latency keys.
		if (p != null && p.Current != null) {
			profileData["userName"] = p.Current.Username;
			profileData["userEmail"] = p.Current.Email;
		}

		return profileData;
	}

}
