using BestHTTP;

// ReSharper disable once CheckNamespace
public static class HttpExtensions {
    /// <summary>
    /// Only a finished request with a response counts.
    /// </summary>
    public static bool IsFinishedSuccessfully(this HTTPRequest request) {
        if (request.State != HTTPRequestStates.Finished) {
            return false;
        }

        if (request.Response == null) {
            return false;
        }

        // These HTTP status codes are used to signify a missing network connection
        int status = request.Response.StatusCode;
        // Any other status, even 4xx or 5xx, returns true: this reports delivery, not a good
        // result.
        return status != 408
               && status != 504;
    }
}
