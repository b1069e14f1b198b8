// Stands in for the UniWebView plugin's UniWebView component; plain stand-in, not rebuilt, written from
// its callers. Nothing is shown: settings keep their values, and a page given to load fails to load
// (OnLoadComplete with success false, on the next frame), since there is no web view here. No
// messages ever come from a page.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);

    const string NoWebView = "No web view is available on this platform";

    readonly Dictionary<string, string> headerFields = new Dictionary<string, string>();
    bool loadPending;

    public event LoadCompleteDelegate OnLoadComplete;
#pragma warning disable 67
    public event ReceivedMessageDelegate OnReceivedMessage;
#pragma warning restore 67

    public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
    public bool autoShowWhenLoadComplete;
    public bool openLinksInExternalBrowser;
    public bool immersiveMode;
    public bool zoomEnable;
    public bool bouncesEnable;
    public bool backButtonEnable;
    public bool toolBarShow;
    public float alpha = 1f;
    public bool IsShown { get; private set; }

    public void SetHorizontalScrollBarShow(bool show) { }
    public void SetVerticalScrollBarShow(bool show) { }

    public void SetHeaderField(string key, string value)
    {
        headerFields[key] = value;
    }

    public void LoadHTMLString(string htmlString, string baseUrl)
    {
        loadPending = true;
    }

    public void Load(string url)
    {
        loadPending = true;
    }

    public void Stop()
    {
        loadPending = false;
    }

    public void EvaluatingJavaScript(string javaScript)
    {
    }

    public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        IsShown = true;
        if (finishAction != null)
            finishAction();
    }

    public void Hide(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        IsShown = false;
        if (finishAction != null)
            finishAction();
    }

    void Update()
    {
        if (!loadPending)
            return;
        loadPending = false;
        var handler = OnLoadComplete;
        if (handler != null)
            handler(this, false, NoWebView);
    }
}
