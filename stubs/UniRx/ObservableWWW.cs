// Stand-in for UniRx.ObservableWWW: Get downloads the text at the URL (on the thread pool, over System.Net) and
// gives it, or the download's error, on the main thread.
using System.Net;
using System.Text;

namespace UniRx
{
    public static class ObservableWWW
    {
        public static IObservable<string> Get(string url)
        {
            return Observable.Start(() =>
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    return client.DownloadString(url);
                }
            }, Scheduler.ThreadPool).ObserveOnMainThread();
        }
    }
}
