using System;

public static class DisplayNameAvailabilityCheck
{
    public class Data
    {
        public bool Available { get; set; }
    }

    /// <summary>
    /// Both checks post to the same endpoint and differ only in the body field, so each request
    /// sends either a username or an email.
    /// </summary>
    public static void ByUser(string userPart, Action<bool> onResult)
    {
        var request = new ApiRequest("/profile/available", BestHTTP.HTTPMethods.Post, null, true);
        request.AddParameter("username", userPart);

        request.Execute<Data>(result => OnResult(result, onResult));
    }

    public static void ByEmail(string email, Action<bool> onResult)
    {
        var request = new ApiRequest("/profile/available", BestHTTP.HTTPMethods.Post, null, true);
        request.AddParameter("email", email);
 
        request.Execute<Data>(result => OnResult(result, onResult));
    }

    /// <summary>
    /// Data is read only when IsSuccess is true, because the || short-circuits on failure.
    /// </summary>
    private static void OnResult(ApiResponse<Data> result, Action<bool> onResult)
    {
        // We return true on failure.
        // Server will validate and return possible errors independently, so this is just to prevent
        // sending invalid data to the server explicitly.
        onResult(result.IsSuccess == false || result.Data.Available);
    }
}
