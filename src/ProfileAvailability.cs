/*
 * Asks the server whether a username or email is free and reports the answer through a callback;
 * both checks post to the same endpoint with one parameter each.
 */
using System;
using BestHTTP;

public static class ProfileAvailability
{
	public class AvailabilityResponse
	{
		public bool Available { get; set; }
	}

	public static void CheckUsername(string username, Action<bool> callback)
	{
		ApiRequest request = new ApiRequest("/profile/available", HTTPMethods.Post, null, true);
		request.AddParameter("username", username);
		request.Execute<AvailabilityResponse>(delegate(ApiResponse<AvailabilityResponse> response)
		{
			HandleResponse(response, callback);
		});
	}

	public static void CheckEmail(string email, Action<bool> callback)
	{
		ApiRequest request = new ApiRequest("/profile/available", HTTPMethods.Post, null, true);
		request.AddParameter("email", email);
		request.Execute<AvailabilityResponse>(delegate(ApiResponse<AvailabilityResponse> response)
		{
			HandleResponse(response, callback);
		});
	}

	private static void HandleResponse(ApiResponse<AvailabilityResponse> response, Action<bool> callback)
	{
		// A failed request reports true, as if available; Data is read only when the request
		// succeeded.
		callback(!response.IsSuccess || response.Data.Available);
	}
}
