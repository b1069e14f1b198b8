/*
 * Shows a popup for a lost connection. It keeps the request that triggered it and shows the retry
 * button only when such a request exists. Each frame it mirrors that request's retry countdown
 * into a label. Closing forces a diagnostic retry, and the diagnostic page's completion retries
 * the request unless it is processing or finished, then hides the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NoInternetPopup : AnimatedMenuPage<NoInternetPopup>
{
    public RestRequest Originator { get; private set; }

    public GameObject RetryButton;
    public Text RetryTimeout;

    private int displayedCountdown;
    
    public static void Show(RestRequest request = null)
    {
        CreateInstance();
        Instance.ShowInstance(request);
    }

    public static void Hide() {
        if (Instance == null) return;
        Instance.Close ();
    }

    protected void ShowInstance(RestRequest request)
    {
        // A second Show while visible is ignored, so the first request stays the Originator.
        if (Visible.Value)
        {
            return;
        }
        Originator = request;

        // -1 differs from any countdown of zero or more, so the first Update with one refreshes
        // the label.
        displayedCountdown = -1;

        RetryButton.SetActive(request != null);
        Open();
        Debug.LogError("Showing NoInternetPopup");
    }

    protected override void Close() {
        base.Close();
        DiagnosticMenuPage.ForceRetry();
    }

    protected override void Update()
    {
        base.Update();

        if (Originator != null && displayedCountdown != Originator.RetryCountdown)
        {
            // The label changes only when the countdown does: a drop from 5 to 4 shows "Try again
            // (4)", a negative value shows connecting, and a rise (such as -1 to 10) shows no
            // internet.
            if (displayedCountdown > Originator.RetryCountdown)
            {
                if (Originator.RetryCountdown >= 0)
                {
                    RetryTimeout.text = String.Format("Try again ({0})", displayedCountdown - 1);
                }
                else
                {
                    RetryTimeout.text = "Connecting...";
                }
            }
            else
            {
                RetryTimeout.text = "No Internet";
            }

            displayedCountdown = Originator.RetryCountdown;
        }
    }

    public void OnRetryClicked()
    {
        // Reachable only through the retry button, which is shown only when a request exists.
        Originator.Retry();
    }

    public void OpenDiagnosticPage()
    {
        DiagnosticMenuPage.Show(() =>
        {
            if (Originator != null && Originator.State != BestHTTP.HTTPRequestStates.Processing &&
                Originator.State != BestHTTP.HTTPRequestStates.Finished)
            {
                Originator.Retry();
            }
            NoInternetPopup.Hide();
        });
    }
}
