using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is the MENU Page of the lick trainer.
/// It shows the NEXT button once the player has earned at least 1 star on the current lick.
/// </summary>
public class MGLickMenuPage : AnimatedMenuPage<MGLickMenuPage>
{
    public MGLickLogic LickLogic;
    public GameObject NextLickButton;
    public Text NextLickButtonText;
    public AutoSpeederToggle AutoSpeederToggle;

    protected override void Awake()
    {
        base.Awake();

        // The toggle starts on here, and ShowUI(true) switches it back on each time the UI
        // reappears.
        AutoSpeederToggle.ToggledOn = true;

        // Piano finger calibration hides this page's UI while it runs and shows it again when it
        // stops.
        PianoFingerSetupCalibration.OnPianoFingerCalibrationStarted += HideForPianoPage;
        PianoFingerSetupCalibration.OnPianoFingerCalibrationStopped += ShowForPianoPage;

        // Connect our methods for when the state of the progress bar changes.
        MGLickLogic.OnPlayNextLick += RefreshUI;
        MGLickLogic.OnSetProgress += RefreshUI;
    }

    protected override void OnDestroy()
    {
        // These events are static, so they would keep calling into this page after it is destroyed
        // unless removed here.
        PianoFingerSetupCalibration.OnPianoFingerCalibrationStarted -= HideForPianoPage;
        PianoFingerSetupCalibration.OnPianoFingerCalibrationStopped -= ShowForPianoPage;

        // Disconnect our methods for when the state of the progress bar changes.
        MGLickLogic.OnPlayNextLick -= RefreshUI;
        MGLickLogic.OnSetProgress -= RefreshUI;

        base.OnDestroy();
    }

    public static void Show()
    {
        CreateInstance();
        Instance.Open();
    }

    /// <summary>
    /// Opens the page with its UI hidden.
    /// </summary>
    protected override void Open()
    {
        base.Open();

        // The page opens with its canvas hidden, so ShowUI(true) must be called before anything is
        // visible.
        ShowUI(false);
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    /// <summary>
    /// Also checks to see if we need to show NEXT button.
    /// </summary>
    public static void ShowUI(bool show)
    {
        // If we're not playing the Lick Trainer, don't continue.
        if (Instance == null || SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseData == null)
        {
            // Without loaded exercise data this returns early, so neither the canvas nor the
            // toggle changes.
            return;
        }

        Instance.ToggleCanvas(show);

        if (show)
        {
            //ok to do when we show ui again
            Instance.AutoSpeederToggle.ToggledOn = true;

            Instance.RefreshUI();
        }
    }

    /// <summary>
    /// This is called in the editor inspector to set the playback speed when we tap a button
    /// </summary>
    public void SetPlaybackSpeed(int playbackSpeed)
    {
        LickLogic.SetSelectedTempo(playbackSpeed);
    }

    /// <summary>
    /// Check if we should show lick select UI
    /// </summary>
    public void RefreshUI()
    {
        // With at least one star the button shows "Next lick" when another lick exists and "Finish
        // trainer" otherwise; with zero stars it stays hidden.
        if (LickLogic.NextLickAvailable() && LickLogic.GetAmountOfStarsEarned() >= 1)
        {
            NextLickButtonText.text = "Next lick";
            NextLickButton.SetActive(true);
        }
        else if (LickLogic.GetAmountOfStarsEarned() >= 1)
        {
            NextLickButtonText.text = "Finish trainer";
            NextLickButton.SetActive(true);
        }
        else
        {
            NextLickButton.SetActive(false);
        }
    }

    private void HideForPianoPage()
    {
        ShowUI(false);
    }

    private void ShowForPianoPage()
    {
        ShowUI(true);
    }
}
