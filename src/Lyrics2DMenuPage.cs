/*
 * Shows the current and upcoming lyric lines during gameplay, timed by the backing track's
 * playback position. Injected services and observables are stored in Initialize; Start builds the
 * coloring template and subscribes to exercise data, practice mode, chord diagram and webcam
 * visibility changes. Each of these re-evaluates whether the page's GameObject should be active.
 * Loading an exercise replaces the lyrics cursor, and Update advances that cursor every frame,
 * rewriting text only when the cursor reports a change.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

public class Lyrics2DMenuPage : MenuPage<Lyrics2DMenuPage>
{
    [SerializeField]
    private Color highlightColor;
    [SerializeField]
    private Color upcomingWordColor;
    [SerializeField]
    private Text currentLineText;
    [SerializeField]
    private Text nextLineText;
    [SerializeField]
    private GameObject currentLine;
    [SerializeField]
    private GameObject nextLine;

    private readonly UniRx.CompositeDisposable subscriptions = new UniRx.CompositeDisposable();
    private string textColorTemplate;

    private bool preventLyricsVisibility;

    private GpLyricsCursor gpLyricsCursor;

    private NotationManager notationState;
    private IBackingTrackStateProvider backingTrackState;
    private WebCamViewerManager webCamViewerManager;
    private IObservable<ExerciseData> exerciseDataSource;

    [Inject]
    public void Initialize(NotationManager notationState, IBackingTrackStateProvider backingTrackState, IObservable<ExerciseData> exerciseDataSource, [InjectOptional] WebCamViewerManager webCamViewerManager)
    {
        this.notationState = notationState;
        this.backingTrackState = backingTrackState;
        this.webCamViewerManager = webCamViewerManager;
        this.exerciseDataSource = exerciseDataSource;
        // This subscription is made at injection, before Start, and is disposed with the others in
        // OnDestroy.
        this.notationState.NotationChanged.Subscribe(_ => this.UpdateLyricsVisibility()).AddTo(this.subscriptions);
    }

    public static void Show()
    {
        CreateInstance().ShowInstance();
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    private void Start()
    {
        // Doubled braces escape to literal placeholders: {0} is the sung part, {1} the separator,
        // {2} the upcoming words. With "Hello" and "world" the result is the highlight-colored
        // "Hello", a space, then the upcoming-colored "world".
        this.textColorTemplate = $"<color=#{this.highlightColor.ToHexRgb()}>{{0}}</color>{{1}}<color=#{this.upcomingWordColor.ToHexRgb()}>{{2}}</color>";

        MainGameplayController.LegacyPracticeModeEnabled.Subscribe(this.HandleOnPracticeModeEnabled).AddTo(this.subscriptions);
        MainGameplayController.MainGameplayExited.Subscribe(_ => Hide()).AddTo(this.subscriptions);

        // A plain C# event, so it must be unsubscribed by hand in OnDestroy, unlike the Rx
        // subscriptions.
        ChordReminder.OnChordDiagramActivated += this.PreventLyricsVisibility;
        
        if (webCamViewerManager != null)
        {
            // AddTo(this) ties this subscription to the component's lifetime instead of the shared
            // composite.
            webCamViewerManager.IsWebCamViewerVisible.Subscribe(_ => this.UpdateLyricsVisibility()).AddTo(this);
        }

        // Null exercise data is filtered out, so the previously loaded lyrics stay in place.
        this.exerciseDataSource.Where(exerciseData => exerciseData != null).Subscribe(this.LoadNewLyrics).AddTo(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ChordReminder.OnChordDiagramActivated -= this.PreventLyricsVisibility;
        this.subscriptions.Dispose();
    }

    private void ShowInstance()
    {
        this.CanvasScaler.matchWidthOrHeight = 1f;
        this.Open();
    }

    private void HandleOnPracticeModeEnabled(bool enabled)
    {
        this.UpdateLyricsVisibility();
    }

    private void PreventLyricsVisibility(bool preventVisibility)
    {
        this.preventLyricsVisibility = preventVisibility;
        this.UpdateLyricsVisibility();
    }

    private void UpdateLyricsVisibility()
    {
        // Deactivating the GameObject also stops Unity from calling Update on this component.
        this.gameObject.SetActive(this.ShouldShowLyrics());
    }

    /// <summary>
    /// Lyrics are visible only when no chord diagram or webcam view is showing, the top half is
    /// free and a cursor exists.
    /// </summary>
    private bool ShouldShowLyrics()
    {
        if (this.preventLyricsVisibility)
        {
            return false;
        }

        var webCamViewerActive = this.webCamViewerManager != null && this.webCamViewerManager.IsWebCamViewerVisible.Value;

        if (webCamViewerActive)
        {
            return false;
        }

        if (this.notationState.IsTopHalfBusyWithGuitarLikeInstrument)
        {
            return false;
        }
        
        return this.gpLyricsCursor != null;
    }

    private void LoadNewLyrics(ExerciseData exerciseData)
    {
        this.currentLineText.text = string.Empty;
        this.nextLineText.text = string.Empty;

        // Missing lyrics give a null cursor, which hides the page and makes Update return early.
        this.gpLyricsCursor = exerciseData.GpLyrics?.MakeLyricsCursor(exerciseData.TimeGrid);

        this.UpdateLyricsVisibility();
    }

    void Update()
    {
        if (this.gpLyricsCursor == null)
        {
            return;
        }

        // Lines are rewritten only when the result carries changes; an active phrase with null
        // changes keeps its current text.
        var updateResult = this.gpLyricsCursor.UpdateTimePosition(this.backingTrackState.CurrentPlaybackPositionInAir);

        if (!updateResult.CurrentPhraseActive)
        {
            this.currentLineText.text = string.Empty;
            this.currentLine.SetActive(false);
        }
        else if (updateResult.CurrentPhraseChanges != null)
        {
            var currentPhrase = updateResult.CurrentPhraseChanges.Value;
            // The space is added only while upcoming words remain, so a fully sung line has no
            // trailing space.
            var space = currentPhrase.Unhighlighted.Length > 0 ? " " : string.Empty;
            this.currentLineText.text = string.Format(this.textColorTemplate, currentPhrase.Highlighted, space, currentPhrase.Unhighlighted);
            this.currentLine.SetActive(true);
        }

        // The next line is updated independently of the current line, so either can be hidden
        // alone.
        if (!updateResult.NextPhraseActive)
        {
            this.nextLineText.text = string.Empty;
            this.nextLine.gameObject.SetActive(false);
        }
        else if (updateResult.NextPhraseChanges != null)
        {
            this.nextLineText.text = updateResult.NextPhraseChanges;
            this.nextLine.gameObject.SetActive(true);
        }
    }
}
