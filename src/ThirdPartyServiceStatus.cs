using System;
using Newtonsoft.Json;
using UniRx;
using BestHTTP;

/// <summary>
/// The server's third-party service status: whether YouTube content, and the player's own YouTube
/// content, may be shown. Asked once from "/third_party_service_status" when the service is made;
/// the answer (or the failure) is kept and handed to everyone who asks for it later.
/// </summary>
public class ThirdPartyServiceStatus
{
    /// <summary>The status as the server sends it.</summary>
    public class Status : IYouTubeContentInfo
    {
        [JsonProperty("youtube_content_available")]
        public bool YouTubeContent { get; set; }

        [JsonProperty("personal_youtube_content_available")]
        public bool PersonalYouTubeContent { get; set; }
    }

    private readonly AsyncSubject<IYouTubeContentInfo> data = new AsyncSubject<IYouTubeContentInfo>();

    public ThirdPartyServiceStatus()
    {
        var request = new ApiRequest("/third_party_service_status", HTTPMethods.Get, null, true);
        request.Execute<Status>(response =>
        {
            if (response.IsSuccess && response.Data != null)
            {
                data.OnNext(response.Data);
                data.OnCompleted();
            }
            else
            {
                data.OnError(new Exception("Third-party service status request failed: " + response.Message));
            }
        });
    }

    /// <summary>The status: one value once the answer has come, or the error of a failed request.</summary>
    public IObservable<IYouTubeContentInfo> Data
    {
        get { return data.AsObservable(); }
    }
}
