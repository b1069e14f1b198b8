/*
 * Fetches news from the server once and keeps it in static fields for later calls. The messages
 * are sorted newest first and each image is downloaded before the page opens. ShowAsObservable
 * emits whether the page will be shown. When onlyNewContent is set, the page shows only if the
 * newest item is newer than the stored timestamp of the last news displayed. Show fires this and
 * ignores the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Privaren.Networking;

public class NewsMenuPage : AnimatedMenuPage<NewsMenuPage> {
    private static readonly News DefaultItem = new News {
        Title = "All the latest\nfeatures are available",
        Description = "We're working hard to improve Privaren with each release. Stay tuned for the next big update!",
        MoreUrl = "https://forum.example/phpbb3/viewforum.php?f=2"
    };

    /// <summary>
    /// Set once the first fetch completes; after that, later calls reuse the news list without a
    /// new request.
    /// </summary>
    private static bool ready;
    private static readonly StoredValue<DateTime> LastDisplayedTimestamp = new StoredValue<DateTime>("NewsShown");
    private static IDisposable showHandle;
    private static IDisposable requestHandle;
    private static List<News> news = new List<News>();

    public NewsSnappingScrollView NewsScrollView;

    private static bool AreThereUnreadNews {
        // The list is sorted newest first, so First is the newest item.
        get { return news.Count > 0 && news.First().TimeStamp > LastDisplayedTimestamp.Value; }
    }

    public static void Show(bool onlyNewContent = false) {
        // The earlier show subscription is disposed so that only one is live at a time.
        Disposable.SafeDispose(ref showHandle);
        showHandle = ShowAsObservable(onlyNewContent).Subscribe(show => { });
    }

    public static IObservable<bool> ShowAsObservable(bool onlyNewContent = false) {
        Disposable.SafeDispose(ref requestHandle);
        return Observable.Create<bool>(observer => {
            Action fetchNews = () => {
                // Without onlyNewContent the page always shows; with it, the page shows only when
                // there is unread news.
                var willShow = !onlyNewContent || AreThereUnreadNews;
                observer.OnNext(willShow);
                observer.OnCompleted();
                if (willShow) {
                    ShowInstance();
                }
            };

            if (ready) {
                fetchNews();
            } else {
                var url = new UrlBuilder(ServerSettings.ApiAddress, "/app/whatsnew", null, null);
                requestHandle = HTTP.RequestJson<WhatsNewResponse>(url, HTTPMethods.Post, null)
                    .DoOnError(exception => {
                        observer.OnNext(false);
                        observer.OnError(exception);
                        observer.OnCompleted();
                        Disposable.SafeDispose(ref requestHandle);
                    })
                    .SelectMany(response => {
                        // An empty response is replaced by the default item, so news[0] exists
                        // when the page is populated.
                        news = response.Data.Messages.OrderByDescending(n => n.TimeStamp).ToList();
                        if (news.Count == 0) {
                            news.Add(DefaultItem);
                        }
                        // Only items with an image URL go on to download; items without one are
                        // still kept in the list.
                        return news.Where(n => n.ImageUrl != null);
                    })
                    .SelectMany(item => HTTP.DownloadImage(new Uri(item.ImageUrl), null)
                        .Do(texture => item.Image = texture))
                    .Subscribe(texture => { }, exception => { }, () => {
                        // The ready flag and the display happen only in the completion callback,
                        // that is, after every image download has finished.
                        ready = true;
                        fetchNews();
                    });
            }
            // Disposing the returned subscription does not stop the request; requestHandle is
            // disposed at the next ShowAsObservable call.
            return Disposable.FromAction(() => { });
        });
    }

    private static void ShowInstance() {
        CreateInstance();
        Instance.PopulateAndShow();
    }

    private void PopulateAndShow() {
        NewsScrollView.AddRange(news);
        // Storing the newest timestamp keeps later onlyNewContent calls from showing the page
        // until newer news arrives.
        LastDisplayedTimestamp.Value = news[0].TimeStamp;
        Open();
    }

    private class WhatsNewResponse {
        public List<News> Messages { get; set; }
    }
}
