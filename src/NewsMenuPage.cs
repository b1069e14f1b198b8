/*
 * Shows a news page fed by a one-time POST to /app/whatsnew. The response is sorted newest first,
 * falls back to a default item when empty, and gets images downloaded for items that have an
 * ImageUrl before the static ready flag is set. Later calls reuse the static news list without a
 * request. Opening the page stores the newest timestamp in prefs, which AreThereUnreadNews
 * compares against.
 */
using DSP;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Privaren.Networking;

public class NewsMenuPage : AnimatedMenuPage<NewsMenuPage>
{
    public NewsSnappingScrollView NewsScrollView;

    /// <summary>
    /// The timestamp is saved in prefs. Its default(DateTime) start means any later timestamp
    /// counts as unread.
    /// </summary>
    private static readonly CastedPrefsValue<DateTime> LastDisplayedTimestamp =
        new CastedPrefsValue<DateTime>("NewsShown", default(DateTime));

    private static bool ready;
    private static IDisposable showHandle;
    private static IDisposable requestHandle;

    private static readonly News DefaultItem = new News()
    {
        Title = "All the latest\nfeatures are available",
        Description = "We're working hard to improve Privaren with each release. Stay tuned for the next big update!",
        MoreUrl = "https://forum.example/phpbb3/viewforum.php?f=2"
    };
    
    private static List<News> news = new List<News>();

    private static bool AreThereUnreadNews
    {
        get
        {
            // The list is sorted descending, so First is the newest item. An empty list never
            // counts as unread.
            return news.Count > 0 && news.First().TimeStamp > LastDisplayedTimestamp.Value;
        }
    }

    public static void Show(bool onlyShowIfUnseenNews = false)
    {
        Disposable.SafeDispose(ref showHandle);
        // Whether the page was actually shown is ignored here.
        showHandle = ShowAsObservable(onlyShowIfUnseenNews).Subscribe(
            wasShown => { });
    }

    public static IObservable<bool> ShowAsObservable(bool onlyShowIfUnseenNews = false)
    {
        // The previous request is dropped when this method is called, not when the result is
        // subscribed.
        Disposable.SafeDispose(ref requestHandle);
        return Observable.Create<bool>(observer =>
        {
            Action onReady = () =>
            {
                // When onlyShowIfUnseenNews is false, the page is shown regardless of what has
                // been read.
                bool showPage = !onlyShowIfUnseenNews || AreThereUnreadNews;

                observer.OnNext(showPage);
                observer.OnCompleted();

                // Subscribers get the result and completion before the page opens.
                if (showPage)
                {
                    ShowInstance();
                }
            };

            if (ready)
            {
                onReady();
            }
            else
            {
                requestHandle = HTTP
                    .RequestJson<NewsHost>(new APIParameterBuilder()
                        .UsingMethod(HTTPMethod.Post)
                        .ToRequest("/app/whatsnew"))
                    .DoOnError(e =>
                    {
                        // Emits false before the error. ready stays false, so the next call
                        // requests again.
                        observer.OnNext(false);
                        observer.OnError(e);
                        observer.OnCompleted();
                        Disposable.SafeDispose(ref requestHandle);
                    })
                    .SelectMany(response =>
                    {
                        news = response.Data.Messages.OrderByDescending(item => item.TimeStamp).ToList();

                        if (news.Count == 0)
                        {
                            news.Add(DefaultItem);
                        }

                        // Only items with an image URL continue to the download step. Items
                        // without one stay in news.
                        return news.Where(item => item.ImageUrl != null);
                    })
                    .SelectMany(item =>
                    {
                        return HTTP.DownloadImage(new BasicRequest(item.ImageUrl, HTTPMethod.Get))
                            .Do(texture => item.Image = texture);
                    })
                    .Subscribe(_ => {}, e => {}, () =>
                    {
                        // This runs only after every image download has completed.
                        ready = true;
                        onReady();
                    });
            }

            // Unsubscribing does nothing here. The request lives on through requestHandle.
            return Disposable.FromAction(() => { });
        });
    }

    private static void ShowInstance()
    {
        CreateInstance().PopulateAndShow();
    }

    private void PopulateAndShow()
    {
        NewsScrollView.AddRange(news);
        // news[0] is the newest because of the descending sort.
        LastDisplayedTimestamp.Value = news[0].TimeStamp;
        Open();

    }

    private class NewsHost
    {
        public List<News> Messages { get; set; }
    }
}
