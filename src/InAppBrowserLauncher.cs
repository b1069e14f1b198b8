/*
 * Opens a URL in a native Android in-app browser. It falls back to Application.OpenURL when the
 * SDK version is unknown or is 19 or lower.
 */
using UnityEngine;

public static class InAppBrowserLauncher
{
    private static AndroidJavaClass inAppBrowserClass;
    public static void Open(string url)
    {
        // Null or empty URLs return without opening anything.
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        InAppBrowserLauncher.Open(url, Colors.Grey1, Colors.Green);
    }

    public static void Open(string url, Color toolbarColor, Color accentColor)
    {
        int? sdkVersion = AndroidSDK.Version();
        if (sdkVersion == null || sdkVersion <= 19)
        {
            Application.OpenURL(url);
            return;
        }

        if (InAppBrowserLauncher.inAppBrowserClass == null)
        {
            // The Java class handle is created on first use and reused for later calls.
            InAppBrowserLauncher.inAppBrowserClass = new AndroidJavaClass("com.privaren.privarennative.InAppBrowser");
        }

        InAppBrowserLauncher.inAppBrowserClass.CallStatic("show", new object[]
        {
            url,
            toolbarColor.r,
            toolbarColor.g,
            toolbarColor.b,
            toolbarColor.a
        });
    }
}
