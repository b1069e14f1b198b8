/*
 * Runs a mini-game's pause overlay. Awake subscribes to a show request from MiniGameMain and to
 * tuner open and close notices from MainGameplayController, and OnDestroy removes those
 * subscriptions. Show and Hide both go through PauseScreen, which sets the shared
 * MiniGameMenus.IsPauseMenu flag, toggles the root object, and picks a clip to start or stop. The
 * button handlers log a session metric where needed and raise static resume, restart or exit
 * events that other code acts on.
 */
using UnityEngine;

public class MiniGamePauseMenu : MonoBehaviour
{
    public delegate void MenuButtonHandler();

    public Animation currentAnimation;

    public string pauseAnimation;

    public string pauseAnimationWithoutTuner;

    public GameObject root;

    public static event MenuButtonHandler OnResume_Pressed;
    public static event MenuButtonHandler OnRestart_Pressed;
    public static event MenuButtonHandler OnExit_Pressed;

    private void Awake()
    {
        // Root starts hidden, so the menu appears only after a show request.
        root.SetActive(false);
        MiniGameMain.OnShow_PauseMenu += Show;
        MainGameplayController.OnTunerOpen_MiniGame += TunerOpened;
        MainGameplayController.OnTunerClose_MiniGame += TunerClosed;
    }

    private void OnDestroy()
    {
        MiniGameMain.OnShow_PauseMenu -= Show;
        MainGameplayController.OnTunerOpen_MiniGame -= TunerOpened;
        MainGameplayController.OnTunerClose_MiniGame -= TunerClosed;
    }

    private void TogglePauseMenu()
    {
        // Toggling is ignored while the present or end menu is up, so the pause menu never opens
        // over them.
        if (!MiniGameMenus.IsPresentMenu && !MiniGameMenus.IsEndMenu)
        {
            if (!MiniGameMenus.IsPauseMenu)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
    }

    private void Show()
    {
        PauseScreen(true);
    }

    private void Hide()
    {
        PauseScreen(false);
        if (OnResume_Pressed != null)
        {
            OnResume_Pressed();
        }
    }

    private void PauseScreen(bool isPauseMenu)
    {
        // In piano lick-play games the on-screen keys are hidden while paused and shown again on
        // resume, unless the present menu is up.
        if (MiniGameMain.syllabus == Instrument.Piano && MiniGameMain.gameType == MiniGame.Content.Lick_Play && !MiniGameMenus.IsPresentMenu)
        {
            PianoKeysUI.ShowPianoKeys(!isPauseMenu);
        }
        MiniGameMenus.IsPauseMenu = isPauseMenu;
        currentAnimation.playAutomatically = true;
        root.SetActive(isPauseMenu);
        // The tuner-free clip is used for piano, or for a non-gameplay game other than chord play.
        // For example, a guitar chord-play game gets pauseAnimation.
        if (MiniGameMain.syllabus == Instrument.Piano || (!MiniGameMain.GameplayGame && MiniGameMain.gameType != MiniGame.Content.Chord_Play))
        {
            currentAnimation.clip = currentAnimation.GetClip(pauseAnimationWithoutTuner);
        }
        else
        {
            currentAnimation.clip = currentAnimation.GetClip(pauseAnimation);
        }
        if (isPauseMenu)
        {
            AnimUtils.startAnimation(currentAnimation);
        }
        else
        {
            AnimUtils.stopAnimation(currentAnimation);
        }
    }

    public void ResumePressed()
    {
        Hide();
    }

    public void RestartPressed()
    {
        SessionMetrics.AddCurrentMinigame(MiniGameMain.Instance, "restarted");
        if (OnRestart_Pressed != null)
        {
            OnRestart_Pressed();
        }
        // Restart subscribers run before the menu closes, and unlike Hide this path does not raise
        // the resume event.
        PauseScreen(false);
    }

    public void TunerPressed()
    {
        MainGameplayController.Instance.OpenTuner(false);
    }

    private void TunerOpened()
    {
        // Both tuner handlers test the same condition, so whatever TunerOpened hides, TunerClosed
        // shows again.
        if (MiniGameMain.GameplayGame || (MiniGameMain.gameType == MiniGame.Content.Chord_Play && MiniGameMain.syllabus != Instrument.Piano))
        {
            MiniGameMain.Instance.gameObject.SetActive(false);
            root.SetActive(false);
        }
    }

    private void TunerClosed()
    {
        if (MiniGameMain.GameplayGame || (MiniGameMain.gameType == MiniGame.Content.Chord_Play && MiniGameMain.syllabus != Instrument.Piano))
        {
            MiniGameMain.Instance.gameObject.SetActive(true);
            // The root stays hidden if the present menu is showing.
            if (!MiniGameMenus.IsPresentMenu)
            {
                root.SetActive(true);
            }
        }
    }

    public void ExitPressed()
    {
        SessionMetrics.AddCurrentMinigame(MiniGameMain.Instance, "quit");
        Exit();
    }

    /// <summary>
    /// Being static, this method can raise the exit event without an instance. ExitPressed calls it
    /// after logging a quit metric.
    /// </summary>
    public static void Exit()
    {
        if (OnExit_Pressed != null)
        {
            OnExit_Pressed();
        }
    }
}
