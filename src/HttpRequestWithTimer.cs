/*
 * Request that resends itself once a second after failures until its connect timeout, measured
 * from the first send, has passed. It raises RequestFinished on every attempt.
 */
using System;
using System.Collections;
using BestHTTP;

public class HttpRequestWithTimer : HTTPRequest {

    public event Action<bool> RequestFinished;
    public DateTime? StartTime { get; private set; }
    
    public HttpRequestWithTimer(Uri url, HTTPMethods method, OnRequestFinishedDelegate callback) : base(url, method, callback) {
    }

    public override HTTPRequest Send() {
        if (StartTime == null) {
            StartTime = DateTime.Now;
        }

        return base.Send();
    }

    protected override void CallCallback() {
        // Aborted counts as success here, so a cancelled request stops retrying and reaches the
        // callback.
        var isSuccess = this.IsFinishedSuccessfully() || State == HTTPRequestStates.Aborted;
        if (RequestFinished != null) {
            RequestFinished(isSuccess);
        }

        if (isSuccess || (StartTime.GetValueOrDefault() + ConnectTimeout) < DateTime.Now) {
            base.CallCallback();
        }
        else {
            CoroutineRunner.Instance.StartCoroutine(retryUntilTimeOut());
        }
    }

    private IEnumerator retryUntilTimeOut() {
        // Send keeps the original StartTime, so retries cannot extend the timeout window.
        yield return new UnityEngine.WaitForSeconds(1f);
        Send();
    }
}
