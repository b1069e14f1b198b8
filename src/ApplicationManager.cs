using UnityEngine;

/// <summary>
/// App-level actions that leave the game, such as opening a web page in the system browser.
/// </summary>
public static class ApplicationManager
{
    public static void OpenURLInBrowser(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        Application.OpenURL(url);
    }
}
