using System;
using System.Collections.Generic;
using BestHTTP;

/// <summary>
/// Measurement data for the back end (dev menu): what describes the session a measurement was made
/// in, and the upload of a latency measurement.
/// </summary>
public static class DspMeasurementData
{
    /// <summary>The session of a measurement: the stored latency settings and, with a profile loaded, the user's name and email.</summary>
    public static Dictionary<string, object> GetSessionInfoForMeasurementData()
    {
        var session = new Dictionary<string, object>();
        LatencyManager.GetAllKeys(session);
        ProfileManager profileManager = SingletonBehaviour<ProfileManager>.Instance;
        if (profileManager != null && profileManager.Current != null)
        {
            session["userName"] = profileManager.Current.Username;
            session["userEmail"] = profileManager.Current.Email;
        }
        return session;
    }

    /// <summary>Sends a latency measurement (latency, impulse response and its scaler) with the session to the back end.</summary>
    public static void SendResponseDataToServer(LatencyMeasurement.Result result, Action<ApiResponse> onFinished)
    {
        var request = new ApiRequest("/session/measurement/dsp", HTTPMethods.Post, null, true);
        request.AddParameter("type", "ImpulseResponse");
        request.AddParameter("data", new Dictionary<string, object>
        {
            { "latency_ms", result.Latency.TotalMilliseconds },
            { "impulse_response", result.EncodedImpulseResponse },
            { "impulse_response_scaler", result.ImpulseResponseScaler }
        });
        request.AddParameter("session", GetSessionInfoForMeasurementData());
        request.Execute(onFinished);
    }
}
