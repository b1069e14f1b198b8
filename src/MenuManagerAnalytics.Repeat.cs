/*
 * Reports the name of the topmost stacked page as a screen view whenever MenuManager opens or
 * closes a page and when the app resumes. It skips repeats, generic dialogs, the menu bar, and the
 * time while the welcome-back screen is visible.
 */
using System.Linq;
using UnityEngine;

// Logs open-screens to analytics systems when screen changes happen
[RequireComponent(typeof(MenuManager))]
public class MenuManagerAnalytics : MonoBehaviour
{

    /// <summary>
    /// Updated only when a screen is actually logged, so filtered screens never reset the repeat
    /// check.
    /// </summary>
    static string previousScreen = null;

    void Awake() {
        var manager = GetComponent<MenuManager>();
        manager.MenuOpened += MenuManager_MenuChanged;
        manager.MenuClosed += MenuManager_MenuChanged;
    }

    void MenuManager_MenuChanged (MenuPage menu) {
        LogScreen();
    }

    public static void LogScreen(bool forceLogging = false) {
        string currentScreen = SingletonBehaviour<MenuManager>.Instance.GetOpenMenuNames().LastOrDefault();

        if (currentScreen == null)
            return;

        if (!forceLogging && previousScreen == currentScreen)
            return;

        if (currentScreen.StartsWith("Generic"))
            return;

        if (currentScreen == "MenuBar")
            return;

        if (WelcomeBackScreen.Visible.Value)
            return;

        previousScreen = currentScreen;

        AppseeUnity.Appsee.StartScreen(currentScreen);
        if (AnalyticsBase.Started) {
            AnalyticsBase.LogEvent("Screen Opened", new System.Collections.Generic.Dictionary<string, object>() { { "Screen Name", currentScreen } });
        }
    }

    /// <summary>
    /// The forced call logs the current screen again after resuming, even if it has not changed.
    /// </summary>
    void OnApplicationPause(bool pause) {
        if (!pause)
            LogScreen(true);
    }

}
