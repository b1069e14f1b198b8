/*
 * Reports the topmost open menu's name to the analytics service whenever MenuManager opens or
 * closes a page, and again when the app resumes.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(MenuManager))]
public class MenuManagerAnalytics : MonoBehaviour {
    private static string previousScreen;

    private void Awake() {
        MenuManager component = base.GetComponent<MenuManager>();
        component.MenuOpened += this.MenuManager_MenuChanged;
        component.MenuClosed += this.MenuManager_MenuChanged;
    }

    private void MenuManager_MenuChanged(MenuPage menuPage) {
        LogScreen();
    }

    public static void LogScreen(bool force = false) {
        string text = SingletonBehaviour<MenuManager>.Instance.GetOpenMenuNames().LastOrDefault();
        if (text == null) {
            return;
        }
        // previousScreen is static and updated only when a name is actually reported, so repeats
        // are skipped unless forced. Generic popups, the menu bar and anything shown while
        // WelcomeBackScreen is visible are never reported.
        if (!force && MenuManagerAnalytics.previousScreen == text) {
            return;
        }
        if (text.StartsWith("Generic")) {
            return;
        }
        if (text == "MenuBar") {
            return;
        }
        if (InterpolatedMenuPage<WelcomeBackScreen>.Visible.Value) {
            return;
        }
        MenuManagerAnalytics.previousScreen = text;
        AppseeUnity.Appsee.StartScreen(text);
    }

    private void OnApplicationPause(bool paused) {
        if (!paused) {
            LogScreen(true);
        }
    }
}
