/*
 * Hides the assigned web view when the app goes to the background and shows it again on resume,
 * each time with a 0.4 second transition and no edge. SetView must be called first, because the
 * handler uses the stored view.
 */
using UnityEngine;

public class UniWebViewHider : MonoBehaviour
{
    private UniWebView uniWebView;

    public void SetView(UniWebView vView)
    {
        this.uniWebView = vView;
    }

    void OnApplicationPause(bool vPaused)
    {
        HandleViewOnApplicationBackground(vPaused);
    }

    private void HandleViewOnApplicationBackground(bool isInAppBackground)
    {
        Debug.Log("UniWebViewHider.HandleViewOnApplicationBackground, going to background = " + isInAppBackground);
        if (isInAppBackground)
        {            
            this.uniWebView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
        }
        else
        {
            this.uniWebView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        }
    }
}
