/*
 * Hides and shows the mini-game panel by playing Animation clips in response to static menu
 * events. The pause menu, end screen and empty present hide it, while closing the present screen,
 * resuming or restarting show it.
 */
using UnityEngine;

public class MiniGamePanelController : MonoBehaviour {
    Animation animator;

    void Awake() {
        animator = gameObject.GetComponent<Animation>();

        MiniGameMain.OnShow_PauseMenu += Hide;
        MiniGameGeneralLogic.OnShowEndScreen += Hide;
        MiniGameGeneralLogic.OnShowPresent_Empty += Hide;
        MiniGamePresentMenu.OnHidePresentScreen += Show;
        MiniGamePauseMenu.OnResume_Pressed += Show;
        PauseMenuPage.OnRestart_Pressed += Show;
        MiniGameEndMenu.OnRestart_Pressed += Show;
    }

    void OnDestroy() {
        MiniGameMain.OnShow_PauseMenu -= Hide;
        MiniGameGeneralLogic.OnShowEndScreen -= Hide;
        MiniGameGeneralLogic.OnShowPresent_Empty -= Hide;
        MiniGamePresentMenu.OnHidePresentScreen -= Show;
        MiniGamePauseMenu.OnResume_Pressed -= Show;
        PauseMenuPage.OnRestart_Pressed -= Show;
        MiniGameEndMenu.OnRestart_Pressed -= Show;
    }

    private void Hide() {
        string clip = GetClip("Hide");
        if (!string.IsNullOrEmpty(clip)) {
            animator.Play(clip);
        }
    }

    private void Show() {
        string clip = GetClip("Show");
        if (!string.IsNullOrEmpty(clip)) {
            animator.Play(clip);
        }
    }

    /// <summary>
    /// Returns the name of the first animation state, in the order the Animation component
    /// enumerates them, whose name contains the given text. When none match it returns an empty
    /// string, and Hide and Show then play nothing.
    /// </summary>
    public string GetClip(string contains) {
        foreach (AnimationState state in animator) {
            if (state.name.Contains(contains)) {
                return (state.name);
            }
        }
        return string.Empty;
    }
}
