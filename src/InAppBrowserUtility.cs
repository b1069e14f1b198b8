/*
 * Opens a URL in a native Android browser window tinted with a background color, or in the system
 * URL handler when the SDK version is unknown or old.
 */
using UnityEngine;

public static class InAppBrowserUtility
{
    static AndroidJavaClass _inAppBrowser;

    public static void ShowWindow(string url, Color backgroundColor)
    {
        int? version = AndroidSDK.Version();
        // An unknown version or level 19 or lower uses the system handler, while 20 and above uses
        // the native window.
        if (!version.HasValue || (version.HasValue && version.Value <= 19))
        {
            Application.OpenURL(url);
            return;
        }

        // The Java class handle is created once and then reused.
        if (_inAppBrowser == null)
            _inAppBrowser = new AndroidJavaClass("com.privaren.privarennative.InAppBrowser");

        _inAppBrowser.CallStatic("show", url, backgroundColor.r, backgroundColor.g, backgroundColor.b, backgroundColor.a);
    }

    public static void Open(string url)
    {
        Open(url, Colors.Grey1, Colors.Green);
    }

    public static void Open(string url, Color backgroundColor, Color barColor)
    {
        // Null or empty URLs open nothing.
        if (string.IsNullOrEmpty(url))
            return;
        ShowWindow(url, backgroundColor);
    }
}
