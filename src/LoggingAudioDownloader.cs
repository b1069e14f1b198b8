/*
 * Downloads a URL as a Unity coroutine, retrying failed requests and enforcing a real-time
 * deadline. WWWDownloader drives the wrapper's enumerator by hand and forwards each yielded value,
 * so frame waits and one-second pauses take effect in its own coroutine. It checks the deadline on
 * each step. After the deadline it sets the wrapper's cancel flag, which the wrapper reads on its
 * next step. When the wrapper finishes, its WWW is copied out and the timeout and finished events
 * fire. The wrapper shares Www, Progress and the cancel flag with callers. It also shows and hides
 * a no-internet popup while retrying.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

using UnityEngine;

using BestHTTP;

public class WWWDownloader : MonoBehaviour
{
    public delegate void WWWDownloadEventHandler<T>(T www);

    public event WWWDownloadEventHandler<WWW> OnWWWDownloadStarted;
    public event WWWDownloadEventHandler<WWW> OnWWWDownloadTimeout;
    public event WWWDownloadEventHandler<WWW> OnWWWDownloadFinished;

    public WWW Www
    {
        get;
        private set;
    }

    private RetryWebRequestWrapper retryWrapper =
        new RetryWebRequestWrapper();

    /// <summary>
    /// The deadline uses realtimeSinceStartup, so it is not affected by Time.timeScale. It is
    /// checked only when the wrapper resumes, so a pending one-second retry wait can run past it.
    /// </summary>
    public IEnumerator DownloadFromURL(string url, float timeout)
    {
        Www = null;
        var timeoutTime = Time.realtimeSinceStartup + timeout;

        IEnumerator retryEnumerator = this.retryWrapper.DownloadFileWithStreaming(url);

        if (OnWWWDownloadStarted != null)
        {
            // Handlers always receive null here, because Www was cleared at the start.
            OnWWWDownloadStarted(Www);
        }

        while (retryEnumerator.MoveNext())
        {
            if (Time.realtimeSinceStartup > timeoutTime)
            {
                Debug.Log("DownloadFromURL cancelled by time out");

                this.retryWrapper.DisposeDownload();
            }

            yield return retryEnumerator.Current;
        }

        //don't copy bytes from RetryWebRequestWrapper WWW object
        //as it returns empty bytes if this wrapper object fails on download the 
        //first time when using bestHTTP plugin
        Www = retryWrapper.Www;

        // A null result means the download was cancelled or never succeeded. The finished event
        // still fires afterwards with the same null.
        if (Www == null && OnWWWDownloadTimeout != null)
        {
            OnWWWDownloadTimeout(Www);
        }

        if (OnWWWDownloadFinished != null)
        {
            OnWWWDownloadFinished(Www);
        }
    }

    /// <summary>
    /// Gets the current download progress.
    /// </summary>
    /// <returns>current download progress</returns>
    public float GetDownloadProgress()
    {
        return retryWrapper.Progress;
    }

    public void DisposeDownloadWWW()
    {
        if(Www == null)
        {
            return;
        }

        Www.Dispose();
        Www = null;
    }
}

public class RetryWebRequestWrapper
{
    public WWW Www
    {
        get;
        private set;
    }

    /// <summary>
    /// The current download progress (0.0 - 1.0)
    /// </summary>
    public float Progress
    {
        get;
        private set;
    }

    /// <summary>
    /// Values of zero or below are ignored, so once a positive limit is set the wrapper cannot go
    /// back to retrying without limit.
    /// </summary>
    public int RetryOnErrorLimit
    {
        get
        {
            return retryOnErrorLimit;
        }
        set
        {
            if (value > 0)
                retryOnErrorLimit = value;
        }
    }


    private bool downloadCancel = false;

    private System.DateTime startTime = System.DateTime.MinValue;

    //set to negative so repeat times only if set
    private int retryOnErrorLimit = -1;

    public IEnumerator DownloadFileWithStreaming(string url, byte[] postData = null, Dictionary<string, string> headers = null)
    {
        downloadCancel = false;

        Www = null;

        Progress = 0;

        startTime = System.DateTime.Now;

        int tryToDownloadCount = this.retryOnErrorLimit;
        do
        {
            WWW www;
            if (postData != null || headers != null)
            {

                www = new WWW(url, postData, headers);
            }
            else
            {
                www = new WWW(url);
            }

            // While polling, Progress only takes values below 1.0. The final value is set once the
            // request is done or cancelled.
            while (!downloadCancel && !www.isDone)
            {
                var currentProgress = www.progress;
                if (currentProgress < 1.0f)
                {
                    Progress = currentProgress;
                }

                yield return null;
            }

            Progress = www.progress;

            if (downloadCancel)
            {
                www.Dispose();
                break;
            }

            // Only an error with an empty body is retried. An error that still came with bytes
            // falls through and is stored as the result.
            if (!string.IsNullOrEmpty(www.error)
                && www.bytes != null && www.bytes.Length == 0)
            {
                // Any three consecutive digits anywhere in the message count as a response code,
                // e.g. "404 Not Found", and stop the retries.
                if (System.Text.RegularExpressions.Regex.IsMatch(www.error, "\\d\\d\\d"))
                {
                    //error is a HTTP response code
                    //We cannot recover from this
                    Www = www;
                    break;
                }

                CheckAndShowNoInternet();

                if (retryOnErrorLimit > 0)
                {
                    --tryToDownloadCount;
                }

                // A request is disposed only while more attempts remain. The last failed one is
                // kept so callers can read its error.
                if (tryToDownloadCount != 0)
                {
                    www.Dispose();
                }
                else
                {
                    Www = www;
                }

                // This wait is forwarded through WWWDownloader, so it delays the next attempt by
                // one real second.
                yield return new WaitForSeconds(1);

                continue;
            }

            HideNoInternetPopupIfShown();
            Www = www;

            yield break;

        } while (!downloadCancel && tryToDownloadCount != 0);

        HideNoInternetPopupIfShown();
    }

    public void DisposeDownload()
    {
        downloadCancel = true;
    }

    private void CheckAndShowNoInternet()
    {
        // The popup appears only after the download has been running longer than the popup's
        // threshold, and only outside main gameplay.
        if(System.DateTime.Now - startTime > NoInternetPopup.TimeoutBeforeShowingInSeconds)
        {
            MainGameplayController mainGameplayController = MainGameplayController.Instance;
            if (mainGameplayController == null || !mainGameplayController.InMainGamePlay)
            {
                NoInternetPopup.Show();
            }
        }
    }

    private void HideNoInternetPopupIfShown()
    {
        NoInternetPopup.Hide();
    }

}
