/*
 * Request that, when reporting is enabled, hides the no-internet popup on success. It shows the
 * popup after failures that persist longer than the popup's timeout, except during main gameplay.
 */
using BestHTTP;

public class HttpRequestWithNoInternetConnectionPopupTimer : HttpRequestWithTimer {
    private readonly bool m_reportStatus;

    public HttpRequestWithNoInternetConnectionPopupTimer(System.Uri url, HTTPMethods method, bool reportStatus, OnRequestFinishedDelegate callback) : base(url, method, callback) {

        m_reportStatus = reportStatus;

        RequestFinished += onRequestFinished;
    }

    private void onRequestFinished(bool isSuccess) {
        if (!m_reportStatus) {
            return;
        }

        if (isSuccess) {
            NoInternetPopup.Hide();
            return;
        }

        // StartTime is kept from the first send, so the elapsed time spans every retry of this
        // request.
        if (StartTime == null || (System.DateTime.Now - (System.DateTime)StartTime) <= NoInternetPopup.TimeoutBeforeShowingInSeconds) {
            return;
        }

        var gameplayController = SingletonBehaviour<MainGameplayController>.Instance;
        if (gameplayController == null || !gameplayController.InMainGamePlay) {
            NoInternetPopup.Show();
        }
    }
}
