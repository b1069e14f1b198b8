/*
 * Runs the in-game pause menu, which is opened through the static Show and closed through Hide.
 * Opening pauses exercise evaluation, records analytics and rebuilds the set of visible buttons
 * from the current gameplay mode, and closing resumes evaluation. The page also rebuilds the
 * buttons whenever practice mode changes. Button handlers forward to MainGameplayController,
 * OnboardingFlow and LessonPreferences. Update slides the back button and the item container in
 * and out using the inherited interpolation value T.
 */
using DG.Tweening;
using LanleTor;
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuPage : InterpolatedMenuPage<PauseMenuPage>
{
  public RectTransform BackButton;
  public RectTransform ItemContainer;
  public GameObject PracticeModeButton;
  public GameObject PlayModeButton;
  public GameObject RestartButton;
  public PauseMenuModeButton SheetModeButton;
  public PauseMenuModeButton ColorSheetModeButton;
  public PauseMenuModeButton TabModeButton;
  public PauseMenuModeButton NoteButton;
  public PauseMenuModeButton FretButton;
  public PauseMenuModeButton NoteFretButton;
  public PauseMenuModeButton TabSheetButton;
  public PauseMenuModeButton SheetFretboardButton;
  public GameObject TunerButton;
  public GameObject CalibrateButton;
  public GameObject SkipButton;
  public Text RestartCountText;
  public Text BackButtonText;

  public override float FadeInDuration
  {
    get { return 0.15f; }
  }
  public override float FadeOutDuration
  {
    get { return 0.15f; }
  }

  /// <summary>
  /// Show calls CreateInstance before Open so that Instance can be used, while Hide simply returns
  /// when no Instance exists.
  /// </summary>
  public static void Show()
  {
    CreateInstance();
    Instance.Open();
  }

  public static void Hide()
  {
    if ( Instance == null )
      return;

    Instance.Close();
  }

  protected override void Awake()
  {
    base.Awake();
    // Keeps the mode buttons in step when practice mode is toggled while the menu is shown.
    // OnDestroy removes the handler, because the static event would otherwise go on holding a
    // delegate to this destroyed page.
    MainGameplayController.OnPracticeModeEnabled += MainGameplayController_OnPracticeModeEnabled;
  }

  protected override void OnDestroy()
  {
    MainGameplayController.OnPracticeModeEnabled -= MainGameplayController_OnPracticeModeEnabled;
    base.OnDestroy();
  }

  protected override void Open()
  {
    base.Open();

    // Evaluation stays paused for as long as the menu is open, and Close sets this flag back to
    // false.
    LanleTor.Instance.GetExerciseSong().GetWelEvaluator().PauseEvaluation = true;
    MissionAnalytics.TrackPauseMenuOpened();
    // Buttons are rebuilt on every open because the mode, the instrument or the notation may have
    // changed since the last time.
    SetupButtons();
  }

  protected override void Close()
  {
    base.Close();

    LanleTor.Instance.GetExerciseSong().GetWelEvaluator().PauseEvaluation = false;
    // The close event is tracked only when gameplay still reports that it is playing after the
    // menu closes.
    if ( MainGameplayController.Instance.IsPlaying() )
      MissionAnalytics.TrackPauseMenuClosed();
  }

  /// <summary>
  /// The flag is ignored, and SetupButtons reads the practice state again from
  /// MainGameplayController.
  /// </summary>
  private void MainGameplayController_OnPracticeModeEnabled( bool enabled )
  {
    SetupButtons();
  }

  private void SetupButtons()
  {
    // The first matching branch wins, in this order: skill test, onboarding, import preview, then
    // normal play. For example, a skill test on Piano128 skips this branch and falls through to
    // the later checks.
    if ( MainGameplayController.Instance.InSkillTest && ProfileManager.CurrentInstrument != Instrument.Piano128 )
    {
      PracticeModeButton.SetActive( false );
      PlayModeButton.SetActive( false );
      RestartButton.SetActive( false );
      RestartCountText.gameObject.SetActive( false );
      SkipButton.SetActive( false );
    }
    else if ( OnboardingFlow.InOnboardingMode )
    {
      PracticeModeButton.SetActive( false );
      PlayModeButton.SetActive( false );
      // In onboarding, restart is offered only while the flow allows it, and the restart count is
      // always shown with the number of restarts left.
      RestartButton.SetActive( OnboardingFlow.OnboardingSongs.PlayerCanRestart );
      RestartCountText.gameObject.SetActive( true );
      RestartCountText.text = OnboardingFlow.OnboardingSongs.RestartsLeft.ToString();
      SkipButton.SetActive( true );
    }
    else if ( MainGameplayController.Instance.InImportPreviewMode )
    {
      PracticeModeButton.SetActive( false );
      PlayModeButton.SetActive( false );
      RestartButton.SetActive( true );
      RestartCountText.gameObject.SetActive( false );
      SkipButton.SetActive( false );
    }
    else
    {
      // Only one of these two buttons is shown, and it is the one that switches to the other mode.
      PracticeModeButton.SetActive( !MainGameplayController.Instance.InPracticeMode );
      PlayModeButton.SetActive( MainGameplayController.Instance.InPracticeMode );
      RestartButton.SetActive( true );
      RestartCountText.gameObject.SetActive( false );
      SkipButton.SetActive( false );
    }

    // Tuner and calibrate visibility depend only on the instrument, whichever branch ran above.
    TunerButton.SetActive( ProfileManager.CurrentInstrument.IsTunable() );
    CalibrateButton.SetActive( ProfileManager.CurrentInstrument == Instrument.Piano128 );

    BackButtonText.text = MissionAnalytics.IsStageRunning ? "BACK TO\nLESSON" : "BACK TO\nMISSION";

    SetupNotationButtons();
  }

  private void SetupNotationButtons()
  {
    // Each instrument family shows only the button that matches its current notation and hides the
    // other family's buttons. Piano has three candidates and guitar-like instruments have five,
    // and if the current value matches none of them, no notation button is shown.
    if ( !LessonPreferences.GuitarLikeInstrument )
    {
      SheetModeButton.gameObject.SetActive( LessonPreferences.CurrentPianoNotation == LessonPreferences.PianoNotation.Standard );
      TabModeButton.gameObject.SetActive( LessonPreferences.CurrentPianoNotation == LessonPreferences.PianoNotation.Blocks );
      ColorSheetModeButton.gameObject.SetActive( LessonPreferences.CurrentPianoNotation == LessonPreferences.PianoNotation.StandardColored );
      FretButton.gameObject.SetActive( false );
      NoteButton.gameObject.SetActive( false );
      NoteFretButton.gameObject.SetActive( false );
      TabSheetButton.gameObject.SetActive( false );
      SheetFretboardButton.gameObject.SetActive( false );
    }
    else
    {
      NoteButton.gameObject.SetActive( LessonPreferences.CurrentGuitarNotation == LessonPreferences.GuitarNotation.Note );
      NoteFretButton.gameObject.SetActive( LessonPreferences.CurrentGuitarNotation == LessonPreferences.GuitarNotation.FretNote );
      FretButton.gameObject.SetActive( LessonPreferences.CurrentGuitarNotation == LessonPreferences.GuitarNotation.Fret );
      TabSheetButton.gameObject.SetActive( LessonPreferences.CurrentGuitarNotation == LessonPreferences.GuitarNotation.TabAndSheet );
      SheetFretboardButton.gameObject.SetActive( LessonPreferences.CurrentGuitarNotation == LessonPreferences.GuitarNotation.SheetAndFretboard );
      SheetModeButton.gameObject.SetActive( false );
      TabModeButton.gameObject.SetActive( false );
      ColorSheetModeButton.gameObject.SetActive( false );
    }
  }

  private void ShowStatusPopup()
  {
    // Picks the first active button in a fixed order. activeInHierarchy also requires active
    // parents, so when nothing counts as active the method returns without showing a popup.
    PauseMenuModeButton aModeButton;
    if ( NoteButton.gameObject.activeInHierarchy )
      aModeButton = NoteButton;
    else if ( FretButton.gameObject.activeInHierarchy )
      aModeButton = FretButton;
    else if ( NoteFretButton.gameObject.activeInHierarchy )
      aModeButton = NoteFretButton;
    else if ( TabSheetButton.gameObject.activeInHierarchy )
      aModeButton = TabSheetButton;
    else if ( SheetFretboardButton.gameObject.activeInHierarchy )
      aModeButton = SheetFretboardButton;
    else if ( SheetModeButton.gameObject.activeInHierarchy )
      aModeButton = SheetModeButton;
    else if ( TabModeButton.gameObject.activeInHierarchy )
      aModeButton = TabModeButton;
    else if ( ColorSheetModeButton.gameObject.activeInHierarchy )
      aModeButton = ColorSheetModeButton;
    else
      return;

    StatusPopup.Show( aModeButton.ModeIcon.sprite, aModeButton.ModeTextfield.text );
  }

  public void BackToMission()
  {
    // The song is recorded as "quit" unless the song-end page is showing.
    if ( !SongEndMenuPage.Visible )
      SessionMetrics.AddCurrentSong( "quit" );

    // Close runs first, which unpauses evaluation and may track the close, and only then does
    // gameplay exit.
    Close();
    MainGameplayController.Instance.ExitMainGameplay( null );
  }

  /// <summary>
  /// EnablePlayMode and EnablePracticeMode both toggle. Because SetupButtons shows only the button
  /// for the other mode, each toggle reaches the mode the button is named for.
  /// </summary>
  public void EnablePlayMode()
  {
    MainGameplayController.Instance.TogglePracticeMode();
  }

  public void EnablePracticeMode()
  {
    MainGameplayController.Instance.TogglePracticeMode();
  }

  public void Restart()
  {
    // Onboarding restarts are handed to the onboarding flow, which skips both the metrics and the
    // normal restart.
    if ( OnboardingFlow.InOnboardingMode )
    {
      OnboardingFlow.OnboardingSongs.Restart();
      return;
    }

    // Restarts in practice mode, or while the song-end page is visible, are not recorded.
    if ( !MainGameplayController.Instance.InPracticeMode && !SongEndMenuPage.Visible )
    {
      SessionMetrics.AddCurrentSong( "restarted" );
    }

    MainGameplayController.Instance.UserRequestedRestart();
  }

  public void ToggleNotation()
  {
    // The notation is toggled and the buttons are rebuilt before the popup, because
    // ShowStatusPopup reads whichever button is now active.
    if ( !LessonPreferences.GuitarLikeInstrument )
      LessonPreferences.ToggleCurrentPiano();
    else
      LessonPreferences.ToggleCurrentGuitar();

    SetupNotationButtons();
    ShowStatusPopup();
  }

  public void OpenTuner()
  {
    MainGameplayController.Instance.OpenTuner( false );
  }

  public void Calibrate()
  {
    SingletonBehaviour< PianoKeysLighter >.Instance.Recalibrate();
  }

  public void Skip()
  {
    // Skip does nothing outside onboarding, which is the only mode where SetupButtons shows its
    // button.
    if ( !OnboardingFlow.InOnboardingMode )
      return;
    OnboardingFlow.OnboardingSongs.PlayerRequestedSkip();
  }

  private void Update()
  {
    // T comes from the base page, and any value above zero means the page is at least partly
    // shown.
    bool isOpen = T > 0f;

    // The back button is also hidden in import preview and onboarding, even while the page is
    // open.
    BackButton.gameObject.SetActive( isOpen && !MainGameplayController.Instance.InImportPreviewMode && !OnboardingFlow.InOnboardingMode );
    ItemContainer.gameObject.SetActive( isOpen );

    if ( isOpen )
    {
      // Offsets shrink to zero as T grows. For example, T = 0.5 puts the back button 50 units up
      // and the container 80 units left, and T = 1 puts both at their resting position.
      BackButton.anchoredPosition = new Vector2( 0f, 100f * ( 1f - T ) );
      ItemContainer.anchoredPosition = new Vector2( -160f * ( 1f - T ), 0f );
    }
  }
}
