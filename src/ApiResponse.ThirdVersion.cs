/*
 * Wraps a completed BestHTTP request as an API result. The constructor copies status and success
 * from the HTTP response and builds a readable message from the request state. A 403 from the API
 * address logs the user out. Subclasses may overwrite Status, IsSuccess and Message afterwards,
 * and the body is exposed raw, as text, or parsed as a JSON list or dictionary.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

public class ApiResponse {
    /// <summary>
    /// The error handler logs each JSON error and marks it handled, so deserialization with these
    /// settings keeps going and leaves failing members at their defaults instead of throwing.
    /// </summary>
    protected static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings {
        Error = OnJsonError
    };

    public ApiRequest ApiRequest { get; private set; }

    public int Status { get; protected set; }
    public bool IsSuccess { get; protected set; }
    public string Message { get; protected set; }

    public string StringResponse {
        get { return Response.DataAsText; }
    }

    public byte[] RawResponse {
        get { return Response.Data; }
    }

    public ApiResponse(ApiRequest request) {
        if (request == null) {
            throw new ArgumentNullException("apiRequest");
        }

        if (request.Request == null) {
            throw new ArgumentException("No HTTPRequest in ApiRequest", "apiRequest");
        }

        ApiRequest = request;

        // Status is 0 and IsSuccess is false when the request produced no response at all.
        Status = Response != null ? Response.StatusCode : 0;
        IsSuccess = Response != null && Response.IsSuccess;
        Message = GetMessage();

        if (ApiRequest.Request.CurrentUri.ToString().StartsWith(ApiAddresses.ApiAddress) && Status == 403) {
            SingletonBehaviour<ProfileManager>.Instance.Logout(true);
        }
    }

    protected BestHTTP.HTTPResponse Response {
        get { return ApiRequest.Request.Response; }
    }

    private string GetMessage() {
        switch (ApiRequest.Request.State) {
            case HTTPRequestStates.Finished:
                ErrorInfo info;
                try {
                    // A finished request, whether it succeeded or not, takes its message from the
                    // Message field of a JSON body. A non-JSON body or a null result falls back to
                    // the HTTP reason text.
                    info = JsonConvert.DeserializeObject<ErrorInfo>(StringResponse);
                    return info.Message;
                }
                catch {
                    return Response.Message;
                }
            case HTTPRequestStates.Error:
                return "Request Finished with error: " +
                       (ApiRequest.Request.Exception != null
                           ? ApiRequest.Request.Exception.Message + "\n" + ApiRequest.Request.Exception.StackTrace
                           : "No Exception");
            case HTTPRequestStates.Aborted:
                return "Request aborted";
            case HTTPRequestStates.ConnectionTimedOut:
                return "Connection timed out!";
            case HTTPRequestStates.TimedOut:
                return "Processing the request timed out!";
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns null when the body's top-level JSON value is not an array.
    /// </summary>
    public List<object> AsJsonList() {
        return Json.Deserialize(StringResponse) as List<object>;
    }

    public Dictionary<string, object> AsJsonDict() {
        return Json.Deserialize(StringResponse) as Dictionary<string, object>;
    }

    public override string ToString() {
        return string.Format("{0} ({1})", Message, Status);
    }

    private static void OnJsonError(object sender, ErrorEventArgs errorArgs) {
        Debug.LogError("Failed to deserialize JSON: " + errorArgs.ErrorContext.Error.Message + " in " + errorArgs.ErrorContext.OriginalObject + "." + errorArgs.ErrorContext.Member);
        Debug.LogError("Full exception info: " + errorArgs.ErrorContext.Error);
        errorArgs.ErrorContext.Handled = true;
    }
}
