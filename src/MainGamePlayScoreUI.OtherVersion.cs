/*
 * Shows the running score, multiplier, multiplier progress bar and best score during play. Open
 * runs Initialize, which clears old subscriptions and reattaches the score calculator's events to
 * handlers that rewrite the labels. It then calls each handler once, so the view matches the
 * current score before any event fires. It also requests the high score for the loaded part and
 * hides the score widgets when the feedback flag or practice tools say so. UnsubscribeAll, run on
 * each Initialize and on destroy, detaches the calculator handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using UniRx;
using Zenject;


public class MainGamePlayScoreUI : MenuPage<MainGamePlayScoreUI>
{
    public GameObject Multiplier;
    public CanvasGroup FinalBar;
    public GameObject ScoreLabels;
    public Text CurrentScoreLabel;
    public Text HighScoreLabel;
    public Text MultiplierLabel;
    
    [SerializeField] GenericDigitalProgressBar multiplierBarView;

    private PlaytimeManager playtimeManager;

    /// <summary>
    /// Used as the fade tween's duration in seconds.
    /// </summary>
    private const float FinalBarFadeSpeed = 5f;

    private bool[] dotsVisibility;

    private CompositeDisposable subscriptions = new CompositeDisposable();
    
    public static void Show()
    {
        CreateInstance();
        Instance.Open();
    }

    [Inject]
    public void Initialize(PlaytimeManager aPlaytimeManager)
    {
        playtimeManager = aPlaytimeManager;
    }

    public static void Hide()
    {
        if (Instance == null) { return; }

        Instance.Close();
    }

    void ScoreCalculator_ScoreChanged(object sender, EventArgs args)
    {
        CurrentScoreLabel.text = SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.TotalScore.ToString();
    }

    void ScoreCalculator_MultiplierChanged(object sender, EventArgs args)
    {
        int multiplier = SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.Multiplier;

        if (multiplier <= 0) { return; }

        MultiplierLabel.text = multiplier + "x";

        // The final bar fades in when the multiplier reaches 5 and out at any other value.
        FinalBar.DOFade(multiplier == 5 ? 1 : 0, FinalBarFadeSpeed);

    }

    /// <summary>
    /// Also attached to multiplier changes, so the bar updates when the multiplier moves. At
    /// multiplier 5 the bar shows 0 steps.
    /// </summary>
    void ScoreCalculator_PointsChanged(object sender, EventArgs args)
    {
        int multiplier = SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.Multiplier;

        if (multiplier <= 0) { return; }

        int points = multiplier == 5 ? 0 :
            SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.Points;

        multiplierBarView.CurrentStep.Value = points;
    }

    protected override void Open()
    {
        base.Open();
        Initialize();
    }

    private void Initialize()
    {
        // Five steps, starting from the calculator's current points.
        multiplierBarView.Initialize(5, SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.Points);

        // Clearing first stops repeated opens from attaching the same handlers twice.
        UnsubscribeAll();

        subscriptions.Add(playtimeManager.ShowFeedbackToUser.Subscribe(HandleShowFeedbackChanged));

        SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.TotalScoreChanged += ScoreCalculator_ScoreChanged;
        SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.MultiplierChanged += ScoreCalculator_MultiplierChanged;
        SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.MultiplierChanged += ScoreCalculator_PointsChanged;
        SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.PointsChanged += ScoreCalculator_PointsChanged;
        HighScoreLabel.gameObject.SetActive(false);

        ScoreCalculator_ScoreChanged(this, EventArgs.Empty);
        ScoreCalculator_MultiplierChanged(this, EventArgs.Empty);
        ScoreCalculator_PointsChanged(this, EventArgs.Empty);

        // Editor songs, or a missing controller or song, get no high score lookup and no
        // practice-tools subscription.
        if(SingletonBehaviour<MainGameplayController>.Instance == null || SingletonBehaviour<MainGameplayController>.Instance.SongData == null || SingletonBehaviour<MainGameplayController>.Instance.SongData.EditorSong)
        {
            return;
        }
        int[] loadedPartInternalIds = SingletonBehaviour<MainGameplayController>.Instance.LoadedPartIds;
        // A part id is sent only when exactly one part is loaded; otherwise null is passed.
        int? partId = (loadedPartInternalIds.Length == 1) ? loadedPartInternalIds[0] : (int?)null;
        GameManager.GetSongPartHighScore(SingletonBehaviour<MainGameplayController>.Instance.SongData.SongId, partId, (score) =>
        {
            // The reply may come after the page is destroyed. A score of 0 leaves the label
            // hidden.
            if (this == null) { return; }

            if (score == 0)
            {
                return;
            }
            HighScoreLabel.text = score.ToString();
            HighScoreLabel.gameObject.SetActive(true);
        });

        // Tied to this object's lifetime with AddTo rather than to the subscriptions collection,
        // so UnsubscribeAll leaves it in place.
        GuitarCore.PracticeMode.PracticeTools.LevelChanged
            .Subscribe(_ =>
                       {
                           Multiplier.SetActive(!GuitarCore.PracticeMode.PracticeTools.Enabled);
                           ScoreLabels.SetActive(!GuitarCore.PracticeMode.PracticeTools.Enabled);
                       })
            .AddTo(this);
    }

    /// <summary>
    /// Both widgets follow the feedback flag, showing on true and hiding on false.
    /// </summary>
    private void HandleShowFeedbackChanged(bool feedBackWindowChandedVal)
    {
        Multiplier.SetActive(feedBackWindowChandedVal);
        ScoreLabels.SetActive(feedBackWindowChandedVal);
    }

    override protected void OnDestroy()
    {
        base.OnDestroy();

        UnsubscribeAll();
    }

    /// <summary>
    /// CompositeDisposable.Clear disposes the feedback subscription. The calculator handlers are
    /// only removed while the scoring handler and its calculator still exist.
    /// </summary>
    private void UnsubscribeAll()
    {
        subscriptions.Clear();
        if (SingletonBehaviour<ScoringHandler>.Instance != null && SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator != null)
        {
            SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.TotalScoreChanged -= ScoreCalculator_ScoreChanged;
            SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.MultiplierChanged -= ScoreCalculator_MultiplierChanged;
            SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.MultiplierChanged -= ScoreCalculator_PointsChanged;
            SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.PointsChanged -= ScoreCalculator_PointsChanged;
        }
    }
}
