/*
 * Fetches the third-party service status once, at construction, with an HTTP GET. It then caches
 * the parsed YouTubeApiStatus in a one-item ReplaySubject.
 */
using UniRx;
using Privaren.Networking;

public class YouTubeApiStatusBackend : Backend {
    private readonly ReplaySubject<ClientTransferable> data = new ReplaySubject<ClientTransferable> (1);

    public YouTubeApiStatusBackend () {
        Request_YouTubeApiStatus ()
            .Subscribe (data);
    }
    public IObservable<ClientTransferable> Data {
        get {
            // Take(1) lets a late subscriber receive the cached status and then complete, rather
            // than stay subscribed.
            return data.Take (1);
        }
    }

    private IObservable<ClientTransferable> Request_YouTubeApiStatus () {
        return HTTP.RequestJson<YouTubeApiStatus> (new YSAPIRequest ("/third_party_service_status", HTTPMethod.Get), null)
            .Select<ObjectResponse<YouTubeApiStatus>, ClientTransferable> (response => response.Data);
    }
}
