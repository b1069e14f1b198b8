/// <summary>
/// Checks that URLs answer HTTP 200, sending one GET at a time with a 10-second timeout and
/// retrying half a second later on a shared coroutine runner. In all-addresses mode each address
/// must pass in order, with up to RetryTimes consecutive failures allowed per address. In
/// any-address mode the addresses are tried round-robin and the first success ends the check.
/// OnRequestFinished routes each result to the handler for the chosen mode, which calls OnSuccess
/// or OnFail, or reports OnReRun and schedules the next Run. Stop aborts the request, cancels the
/// pending retry and rewinds the counters.
/// </summary>
public class ReachabilityDiagnostic : Diagnostic
{
    private readonly string[] addresses;
    private readonly bool checkAllAddresses;
    private BestHTTP.HTTPRequest request;
    /// <summary>
    /// Handle of the delayed Run, kept so Stop can cancel a retry that has not been sent yet.
    /// </summary>
    private UnityEngine.Coroutine retryRun;
    /// <summary>
    /// Consecutive failures on the current address in all-addresses mode; total failures over every
    /// address in any-address mode.
    /// </summary>
    private int failCount;
    private int addressIndex;

    public ReachabilityDiagnostic(string[] addresses, System.Action onSuccess, System.Action onFail, System.Action<bool> onReRun, bool checkAllAddresses)
        : base(onSuccess, onFail)
    {
        this.addresses = addresses;
        OnReRun = onReRun;
        this.checkAllAddresses = checkAllAddresses;
    }

    public const int RetryTimes = 3;
    private const int TimeoutSeconds = 10;
    private const float RetryDelay = 0.5f;

    protected System.Action<bool> OnReRun { get; private set; }

    public override void Run()
    {
        // A request already in flight is not duplicated; the field is cleared when a request
        // finishes or is stopped.
        if (request != null)
        {
            return;
        }
        // The address array must be non-empty, or indexing here fails.
        request = new BestHTTP.HTTPRequest(new System.Uri(addresses[addressIndex]), BestHTTP.HTTPMethods.Get, false, OnRequestFinished);
        request.ConnectTimeout = System.TimeSpan.FromSeconds(TimeoutSeconds);
        request.Timeout = System.TimeSpan.FromSeconds(TimeoutSeconds);
        request.Send();
    }

    public override void Stop()
    {
        if (request != null)
        {
            request.Abort();
        }
        // Counters reset so the next Run starts again from the first address with no failures
        // counted, and an attempt waiting to be sent is cancelled.
        request = null;
        if (retryRun != null)
        {
            SingletonBehaviour<CoroutineRunner>.Instance.StopCoroutine(retryRun);
        }
        failCount = 0;
        addressIndex = 0;
    }

    private void OnRequestFinished(BestHTTP.HTTPRequest finishedRequest, BestHTTP.HTTPResponse response)
    {
        // A request Stop aborted ends with the diagnostic: it is not counted and nothing is retried.
        if (finishedRequest.State == BestHTTP.HTTPRequestStates.Aborted)
        {
            return;
        }
        request = null;
        // Only a finished request with status exactly 200 counts; a redirect or timeout is a
        // failure.
        var succeeded = response != null && response.IsSuccess && response.StatusCode == 200 && finishedRequest.State == BestHTTP.HTTPRequestStates.Finished;
        if (checkAllAddresses)
        {
            HandleAllAddressesResult(succeeded);
        }
        else
        {
            HandleAnyAddressResult(succeeded);
        }
    }

    private void HandleAllAddressesResult(bool success)
    {
        if (success)
        {
            addressIndex++;
            failCount = 0;
            // With one health address, a single success moves the index to 1, which equals the
            // length, so the check passes.
            if (addressIndex == addresses.Length)
            {
                if (OnSuccess != null)
                {
                    OnSuccess();
                }
                return;
            }
        }
        else
        {
            failCount++;
            // With one address failing every time, OnReRun(false) follows failures 1 and 2, and
            // the third failure calls OnFail without a retry.
            if (failCount == RetryTimes)
            {
                if (OnFail != null)
                {
                    OnFail();
                }
                return;
            }
        }
        if (OnReRun != null)
        {
            OnReRun(success);
        }
        retryRun = CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, RetryDelay, Run);
    }

    private void HandleAnyAddressResult(bool success)
    {
        if (success)
        {
            if (OnSuccess != null)
            {
                OnSuccess();
            }
            return;
        }
        failCount++;
        // With 4 addresses and RetryTimes 3, the check fails on the 12th failure, three full
        // rounds.
        if (failCount == RetryTimes * addresses.Length)
        {
            if (OnFail != null)
            {
                OnFail();
            }
            return;
        }
        addressIndex = (addressIndex + 1) % addresses.Length;
        // OnReRun fires only when the round wraps back to the first address, so it marks a new
        // attempt rather than each request.
        if (addressIndex == 0 && OnReRun != null)
        {
            OnReRun(false);
        }
        retryRun = CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, RetryDelay, Run);
    }
}
