/*
 * Runs the pause overlay shared by songs and mini-games. Show creates the singleton and opens it.
 * Open sets the static IsPaused, pauses SongTimer and lays out the buttons once from the current
 * MIDI device list. Close clears IsPaused, resumes the timer when gameplay is playing and hides
 * the notation and mixer submenus. The layout is also rebuilt reactively when practice mode
 * toggles, combined with mastery level changes. The submenu openers check IsPaused, so they do
 * nothing unless this page is open. Update slides the background and toggles the back button
 * according to the interpolation value T.
 */
using System;
using System.Linq;
using Evaluation;
using MusicRepresentations;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using LyricsModeManager = ILyricsModeSwitcher;

public class PauseMenuPage : InterpolatedMenuPage<PauseMenuPage>
{
    /// <summary>
    /// Static hooks used only on the mini-game paths of Restart and BackToMission; a null value
    /// skips the call.
    /// </summary>
    public static Action OnRestart_Pressed;
    public static Action OnExit_Pressed;

    public RectTransform BackButton;
    public RectTransform BackgroundImage;
    public GameObject Items;

    public GameObject PracticeModeButton;
    public GameObject PlayModeButton;
    public GameObject RestartButton;
    public PauseMenuModeButton CurrentNotationButton;
    public GameObject TunerButton;
    public GameObject CalibrateButton;
    public GameObject SkipButton;
    public GameObject MixerButton;
    public GameObject TransposeButton;
    public GameObject LyricsButton;

    public Text RestartCountText;
    public Text BackButtonText;

    private NotationManager _notationManager;
    private LyricsModeManager _lyricsModeManager;

    /// <summary>
    /// Inspector lookup tables from notation enum to icon sprite, read by SetupNotationButton.
    /// </summary>
    [SerializeField]
    private PianoNotationData[] PianoNotationSprites = null;

    [SerializeField]
    private GuitarNotationData[] GuitarNotationSprites = null;
    
    public override float FadeInDuration => 0.15f;
    /// <summary>
    /// True from Open to Close. It is static so the submenu openers can check it without an
    /// instance.
    /// </summary>
    public static bool IsPaused
    {
        get; private set;
    }

    private MidiDeviceManager midiDeviceManager;

    /// <summary>
    /// Zenject calls every [Inject] method, so this overload and the private one below both run.
    /// </summary>
    [Inject]
    public void Initialize(NotationManager notationManager, LyricsModeManager lyricsModeManager)
    {
        _notationManager = notationManager;
        _lyricsModeManager = lyricsModeManager;
    }

    public static void Show()
    {
        CreateInstance();
        Instance.Open();
    }

    public static void Hide()
    {
        // Makes Hide harmless before any Show.
        if (Instance == null)
        {
            return;
        }
        Instance.Close();
    }
	
    protected override void Awake()
    {
        base.Awake();

        // A static event keeps a reference to this page, so the handler is removed again in
        // OnDestroy.
        MiniGameMain.OnShow_PauseMenu += Show;

        if(PlatformDefines.Mobile)
        {
            PlatformAudioManager audioManager = PlatformAudioManager.Instance;
            if(audioManager != null)
            {
                audioManager.InputsChanged += InputDeviceUpdated;
            }
        }
        // Hidden until Update sees T above zero.
        BackgroundImage.gameObject.SetActive(false);
    }


    [Inject]
    private void Initialize(MidiDeviceManager devices)
    {
        midiDeviceManager = devices;

        // CombineLatest emits nothing until both the practice-mode event and LevelChanged have
        // fired once, then emits on either. WithLatestFrom pairs each emission with the latest
        // device-presence flag and passes only that flag to SetupButtons. AddTo ties the
        // subscription's lifetime to this component.
        Observable
        .FromEvent<bool>
            (h => MainGameplayController.OnPracticeModeEnabled += h.Invoke,
            h => MainGameplayController.OnPracticeModeEnabled -= h.Invoke)
        .CombineLatest(MasteryMode.LevelChanged, (_, __) => _)
        .WithLatestFrom(devices.Devices.Select(list => list.Count > 0), (x, y) => y)
        .Subscribe(SetupButtons)
        .AddTo(this);
    }

    protected override void OnDestroy()
    {
        MiniGameMain.OnShow_PauseMenu -= Show;
        
        // Removal runs on every platform. Removing a handler that was never added is a no-op for
        // C# events.
        PlatformAudioManager audioManager = PlatformAudioManager.Instance;
        if (audioManager != null)
        {
            audioManager.InputsChanged -= InputDeviceUpdated;
        }
        base.OnDestroy();
    }

    protected override void Open()
    {
        base.Open();
        IsPaused = true;
        SongTimer.PauseTimer();

        // First takes one device-list value and completes, so this subscription ends after a
        // single SetupButtons call.
        midiDeviceManager
        .Devices
        .First()
        .Select(list => list.Count > 0)
        .Subscribe(SetupButtons);
    }

    protected override void Close()
    {
        base.Close();

        IsPaused = false;

        if (!MiniGameMain.GameplayGame && MainGameplayController.Instance.IsPlaying())
        {
            SongTimer.ResumeTimer();
        }

        if (MainGameplayController.Instance.IsPlaying())
        {
            SongTimer.ResumeTimer();
        }

        // Closing the pause page must also close its submenus, or they would remain over resumed
        // gameplay.
        SimpleMenuPage<NotationSelectionMenuPage>.Hide();
        SimpleMenuPage<MixerMenuPage>.Hide();
    }

    /// <summary>
    /// Picks a base layout by context, in priority order: mini-game, skill test on a non-piano
    /// instrument, onboarding, import preview, then normal play. The overrides after the chain win
    /// over it; for example, Voice hides the notation button even during onboarding. hasMidiDevice
    /// affects only the mixer button.
    /// </summary>
    private void SetupButtons(bool hasMidiDevice)
    {
        if (MiniGameMain.Instance != null)
        {
            PracticeModeButton.SetActive(false);
            PlayModeButton.SetActive(false);
            RestartButton.SetActive(true);
            CurrentNotationButton.gameObject.SetActive(MainGameplayController.Instance.InMainGamePlay);
            RestartCountText.gameObject.SetActive(false);
            SkipButton.SetActive(false);
        }
        else if (MainGameplayController.Instance.InSkillTest && ProfileManager.CurrentInstrument != Instrument.Piano)
        {
            CurrentNotationButton.gameObject.SetActive(true);
            PracticeModeButton.SetActive(false);
            PlayModeButton.SetActive(false);
            RestartButton.SetActive(false);
            RestartCountText.gameObject.SetActive(false);
            SkipButton.SetActive(false);
        }
        else if (OnboardingManager.InOnboardingMode)
        {
            CurrentNotationButton.gameObject.SetActive(true);
            PracticeModeButton.SetActive(false);
            PlayModeButton.SetActive(false);
            RestartButton.SetActive(OnboardingManager.OnboardingSongs.PlayerCanRestart);
            RestartCountText.gameObject.SetActive(true);
            // Shows how many restarts the onboarding song still allows.
            RestartCountText.text = OnboardingManager.OnboardingSongs.RestartsLeft.ToString();
            SkipButton.SetActive(true);
        }
        else if (MainGameplayController.Instance.InImportPreviewMode)
        {
            CurrentNotationButton.gameObject.SetActive(true);
            PracticeModeButton.SetActive(false);
            PlayModeButton.SetActive(false);
            RestartButton.SetActive(true);
            RestartCountText.gameObject.SetActive(false);
            SkipButton.SetActive(false);
        }
        else
        {
            CurrentNotationButton.gameObject.SetActive(true);
            // Exactly one of the two mode buttons shows, the one that switches to the other mode.
            PracticeModeButton.SetActive(!MainGameplayController.Instance.InPracticeMode);
            PlayModeButton.SetActive(MainGameplayController.Instance.InPracticeMode);
            RestartButton.SetActive(true);
            RestartCountText.gameObject.SetActive(false);
            SkipButton.SetActive(false);
        }

        if (MasteryMode.Enabled)
        {
            PracticeModeButton.SetActive(false);
            CurrentNotationButton.gameObject.SetActive(false);
        }

        TunerButton.SetActive(ProfileManager.CurrentInstrument.IsTunable());

        // Example: on mobile with no external input but a connected MIDI keyboard, the mixer is
        // shown as long as the controller is enabled and the instrument is not Voice.
        var enableMixerButton
            = MixerController.Instance.enabled
              && ProfileManager.CurrentInstrument != Instrument.Voice
              && (!PlatformDefines.Mobile
                  || MixerController.MobileDeviceHasExternalInput() || hasMidiDevice);

        MixerButton.SetActive(enableMixerButton);

        // For Voice, hides the notation button and turns on the lyrics and transpose buttons.
        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            CurrentNotationButton.gameObject.SetActive(false);
            LyricsButton.SetActive(true);
            TransposeButton.SetActive(true);
        }

        if(MiniGameMain.Instance != null)
        {
            // These quiz-style mini-games hide the tuner even for tunable instruments.
            switch(MiniGameMain.gameType)
            {
                case MiniGame.Content.Chord_Quiz:
                case MiniGame.Content.Chord_Tap:
                case MiniGame.Content.Chord_Hearing:
                case MiniGame.Content.Question_Quiz:
                    {
                        TunerButton.SetActive(false);
                        break;
                    }
            }
        }
        SetupNotationButton();
        CalibrateButton.SetActive(ProfileManager.CurrentInstrument == Instrument.Piano && MiniGameMain.Instance == null);
    }

    /// <summary>
    /// Linear scan in which the last matching entry sets the icon, and no match leaves the previous
    /// sprite. Guitar-like instruments read the injected manager, while piano reads the static
    /// NotationManager property.
    /// </summary>
    private void SetupNotationButton()
    {
        if (NotationManager.GuitarLikeInstrument)
        {
            foreach (GuitarNotationData data in GuitarNotationSprites)
            {
                if (data.GuitarNotation == _notationManager.CurrentGuitarNotation)
                {
                    CurrentNotationButton.ModeIcon.sprite = data.Sprite;
                }
            }
        }
        else
        {
            foreach (PianoNotationData data in PianoNotationSprites)
            {
                if (data.PianoNotation == NotationManager.CurrentPianoNotation)
                {
                    CurrentNotationButton.ModeIcon.sprite = data.Sprite;
                }
            }
        }
    }

    public void BackToMission()
    {
        if (MiniGameMain.Instance == null)
        {
            // A song that already reached the end screen is not recorded as quit.
            if (!MenuPage<SongEndMenuPage>.Visible.Value)
            {
                SessionMetrics.AddCurrentSong("quit");
            }

            MainGameplayController.Instance.ExitMainGameplay();
        }
        else if (OnExit_Pressed != null)
        {
            SessionMetrics.AddCurrentMinigame(MiniGameMain.Instance, "quit");
            OnExit_Pressed();
        }

        Hide();
    }

    /// <summary>
    /// Both mode buttons call the same toggle. The right direction depends on SetupButtons showing
    /// only the matching button.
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
        if (MiniGameMain.Instance == null)
        {
            // Onboarding restarts go through the onboarding songs, which track the remaining
            // restarts.
            if (OnboardingManager.InOnboardingMode)
            {
                OnboardingManager.OnboardingSongs.RestartSong();
            }
            else
            {
                // Restarts are logged only outside practice mode and before the end screen.
                if (!MainGameplayController.Instance.InPracticeMode && !MenuPage<SongEndMenuPage>.Visible.Value)
                {
                    SessionMetrics.AddCurrentSong("restarted");
                }
                MainGameplayController.Instance.UserRequestedRestart();
            }
        }
        else
        {
            SessionMetrics.AddCurrentMinigame(MiniGameMain.Instance, "restarted");

            if (OnRestart_Pressed != null)
            {
                OnRestart_Pressed();
            }

            // Only the mini-game path hides the page here, while the song path leaves it to the
            // gameplay restart.
            Hide();
        }
    }

    public void ShowNotationMenuPage()
    {
        // Ignores presses unless the pause page is open.
        if (IsPaused)
        {
            SimpleMenuPage<NotationSelectionMenuPage>.Show();
        }
    }

    public void OnMixerButtonPressed()
    {
        if (IsPaused)
        {
            SimpleMenuPage<MixerMenuPage>.Show();
        }
    }

    /// <summary>
    /// The device list argument is not read. Unlike SetupButtons, this ignores the instrument and
    /// MIDI presence, so on mobile only external input counts. An open mixer menu is closed when
    /// the button becomes unavailable.
    /// </summary>
    public void InputDeviceUpdated<DeviceList>(DeviceList deviceList)
    {
        var enableMixerButton
            = MixerController.Instance.enabled
              && (!PlatformDefines.Mobile
                  || MixerController.MobileDeviceHasExternalInput());

        MixerButton.SetActive(enableMixerButton);

        if (MenuPage<MixerMenuPage>.Visible.Value && !enableMixerButton)
        {
            SimpleMenuPage<MixerMenuPage>.Hide();
        }
    }

    public void TogglePause()
    {
        // The trigger may already exist. PauseMenuTrigger.Show also creates nothing for quiz
        // mini-games.
        if(MenuPage<PauseMenuTrigger>.Instance == null)
        {
            PauseMenuTrigger.Show();
        }
        PauseTriggerBackground.TogglePause();
    }

    public void OpenTuner()
    {
        MainGameplayController.Instance.OpenTuner(false);
    }

    public void OpenTransposeMenu()
    {
        if (IsPaused)
        {
            SimpleMenuPage<TransposeMenuPage>.Show();
        }
    }

    public void SwitchLyricsStyle()
    {
        _lyricsModeManager.SwitchMode();
    }

    public void Calibrate()
    {
        PianoKeysLighter.Instance.Recalibrate();
    }

    public void Skip()
    {
        // No-op outside onboarding.
        if (!OnboardingManager.InOnboardingMode)
        {
            return;
        }

        OnboardingManager.OnboardingSongs.SkipSong();
    }

    private void Update()
    {
        // Example for the slide below: with a width of 400, T of 1 puts the background at x 0, and
        // T of 0.5 puts it at -200, partly off to the left.
        bool isVisible = T > 0.0f;

        // Leaving is not offered during import preview or onboarding.
        BackButton.gameObject.SetActive(isVisible && !MainGameplayController.Instance.InImportPreviewMode && !OnboardingManager.InOnboardingMode);
        BackgroundImage.gameObject.SetActive(isVisible);

        if (isVisible)
        {
            BackgroundImage.anchoredPosition = new Vector2(BackgroundImage.sizeDelta.x * (T - 1.0f), 0);
        }
    }
    
    /// <summary>
    /// Serializable pairs so the sprite tables can be edited in the inspector.
    /// </summary>
    [Serializable]
    public struct PianoNotationData
    {
        public NotationManager.PianoNotation PianoNotation;
        public Sprite Sprite;
    }

    [Serializable]
    public struct GuitarNotationData
    {
        public NotationManager.GuitarNotation GuitarNotation;
        public Sprite Sprite;
    }
}
