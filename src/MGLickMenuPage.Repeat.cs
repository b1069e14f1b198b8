/*
 * Menu page for the lick mini-game. It shows a Next lick or Finish trainer button once the current
 * lick has at least one star, and it forwards tempo picks to MGLickLogic. It redraws on
 * MGLickLogic's OnPlayNextLick and OnSetProgress and hides while piano finger calibration runs.
 * The auto speeder is switched on at creation and each time the page is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class MGLickMenuPage : AnimatedMenuPage<MGLickMenuPage>
{
    public MGLickLogic LickLogic;

    public GameObject NextLickButton;

    public Text NextLickButtonText;

    public AutoSpeederToggle AutoSpeederToggle;

    protected override void Awake()
    {
        base.Awake();
        AutoSpeederToggle.ToggledOn = true;
        PianoFingerSetupCalibration.OnPianoFingerCalibrationStarted += HideForPianoPage;
        PianoFingerSetupCalibration.OnPianoFingerCalibrationStopped += ShowForPianoPage;
        MGLickLogic.OnPlayNextLick += RefreshUI;
        MGLickLogic.OnSetProgress += RefreshUI;
    }

    protected override void OnDestroy()
    {
        PianoFingerSetupCalibration.OnPianoFingerCalibrationStarted -= HideForPianoPage;
        PianoFingerSetupCalibration.OnPianoFingerCalibrationStopped -= ShowForPianoPage;
        MGLickLogic.OnPlayNextLick -= RefreshUI;
        MGLickLogic.OnSetProgress -= RefreshUI;
        base.OnDestroy();
    }

    public static void Show()
    {
        MenuPage<MGLickMenuPage>.CreateInstance().Open();
    }

    protected override void Open()
    {
        base.Open();
        // Opens with its canvas hidden until ShowUI(true) is called.
        ShowUI(false);
    }

    public static void Hide()
    {
        if (!(MenuPage<MGLickMenuPage>.Instance == null))
        {
            MenuPage<MGLickMenuPage>.Instance.Close();
        }
    }

    /// <summary>
    /// Does nothing before the page exists or before exercise data is loaded. Showing also
    /// re-enables the auto speeder and refreshes the button.
    /// </summary>
    public static void ShowUI(bool state)
    {
        if (!(MenuPage<MGLickMenuPage>.Instance == null) && MainGameplayController.Instance.LoadedExerciseData != null)
        {
            MenuPage<MGLickMenuPage>.Instance.ToggleCanvas(state);
            if (state)
            {
                MenuPage<MGLickMenuPage>.Instance.AutoSpeederToggle.ToggledOn = true;
                MenuPage<MGLickMenuPage>.Instance.RefreshUI();
            }
        }
    }

    public void SetPlaybackSpeed(int lickTempo)
    {
        LickLogic.SetSelectedTempo(lickTempo);
    }

    /// <summary>
    /// Next lick needs both a following lick and a star. With a star but no following lick, the
    /// same button finishes the trainer, and with no star it is hidden.
    /// </summary>
    public void RefreshUI()
    {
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
