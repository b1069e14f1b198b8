/*
 * Drives the in-game score display: the total score, the multiplier label, a five-bar multiplier
 * meter, the high score, and visibility based on playback and feedback state. Start is a coroutine
 * that colors the final bar, builds the meter, then waits frame by frame until a score calculator
 * exists. Only after that does it subscribe to the calculator and push the current values once.
 * OnEnable and OnDisable manage the playback and feedback subscriptions as a pair, and OnEnable
 * also requests the high score for the loaded song. The score handlers ignore their event
 * arguments and read every value from ScoringHandler.Instance.ScoreCalculator.
 */
using System;
using System.Collections;
using UnityEngine;

public class MainGamePlayScoreUI : MonoBehaviour
{
    public GameObject multiplier;
    public GameObject finalBar;
    public GameObject scoreLabels;
    public UILabel currentScoreLabel;
    public UILabel highScoreLabel;
    public UILabel multiplierLabel;
    public BarChartUI multiplierBarUI;
    public Color[] multiplierBarColors;

    private IEnumerator Start()
    {
        UIWidget widget = finalBar.GetComponent<UIWidget>();
        // Index 4 is the color used at multiplier 5, since colors are looked up as multiplier
        // minus 1. The array therefore needs at least five entries.
        widget.color = multiplierBarColors[4];
        
        SetupMultiplierBarUI();
        
        while (ScoringHandler.Instance == null || ScoringHandler.Instance.ScoreCalculator == null)
        {
            yield return null;
        }
        
        ScoringHandler.Instance.ScoreCalculator.TotalScoreChanged += ScoreCalculator_ScoreChanged;
        ScoringHandler.Instance.ScoreCalculator.MultiplierChanged += ScoreCalculator_MultiplierChanged;
        // The bar handler also listens to multiplier changes, so the bars recolor when the
        // multiplier changes even if the points stay the same.
        ScoringHandler.Instance.ScoreCalculator.MultiplierChanged += ScoreCalculator_PointsChanged;
        ScoringHandler.Instance.ScoreCalculator.PointsChanged += ScoreCalculator_PointsChanged;
        // Direct calls with this as sender show the values that existed before the subscription.
        ScoreCalculator_ScoreChanged(this, EventArgs.Empty);
        ScoreCalculator_MultiplierChanged(this, EventArgs.Empty);
        ScoreCalculator_PointsChanged(this, EventArgs.Empty);
    }
    
    private void ScoreCalculator_ScoreChanged(object sender, EventArgs e)
    {
        currentScoreLabel.text = ScoringHandler.Instance.ScoreCalculator.TotalScore.ToString();
    }
    
    private void ScoreCalculator_MultiplierChanged(object sender, EventArgs e)
    {
        int multiplier = ScoringHandler.Instance.ScoreCalculator.Multiplier;
        // A multiplier of zero or below leaves the display untouched and avoids reading
        // multiplierBarColors at index -1.
        if (multiplier <= 0)
        {
            return;
        }
        
        multiplierLabel.text = multiplier + "x";
        // The final bar is shown only at multiplier 5.
        finalBar.SetActive(multiplier == 5);
    }
    
    private void ScoreCalculator_PointsChanged(object sender, EventArgs e)
    {
        int multiplier = ScoringHandler.Instance.ScoreCalculator.Multiplier;
        if (multiplier <= 0)
        {
            return;
        }
        
        int points = ScoringHandler.Instance.ScoreCalculator.Points;
        
        // For example, with multiplier 3 and 2 points, bars 0 and 1 get multiplierBarColors[2].
        // Bars 2 to 4 get that color multiplied by gray, which halves its RGB values.
        for (int i = 0; i < points; ++i)
        {
            multiplierBarUI.SetBarColor(i, multiplierBarColors[multiplier - 1]);
        }
        for (int i = points; i < 5; ++i)
        {
            multiplierBarUI.SetBarColor(i, multiplierBarColors[multiplier - 1] * Color.gray);
        }
    }
    
    private void OnEnable()
    {
        // MainGameplayController.Instance may not exist yet when this is enabled, so the current
        // state is applied only when it does.
        if (MainGameplayController.Instance != null)
        {
            HandleOnPlayStatusChanged(MainGameplayController.Instance.PlaybackState);
        }
        MainGameplayController.OnPlayStatusChanged += HandleOnPlayStatusChanged;
        AdLessonController.OnNoUserFeedbackChanged += HandleOnNoUserFeedbackChanged;

        // Editor songs, or a missing controller or song data, skip only the high score request.
        // The subscriptions above stay in place.
        if (MainGameplayController.Instance == null ||
            MainGameplayController.Instance.LoadedSongData == null ||
            MainGameplayController.Instance.LoadedSongData.EditorSong)
        {
            return;
        }

        int[] partIds = MainGameplayController.Instance.LoadedPartIds;
        int? partId = default(int?);
        // A part id is passed only when exactly one part is loaded. Otherwise it stays null.
        if (partIds.Length == 1)
        {
            partId = partIds[0];
        }

        ScoresHelper.FetchHighscore(MainGameplayController.Instance.LoadedSongData.SongId, partId,
            delegate(int score)
            {
                // Unity's overloaded == makes a destroyed component compare equal to null, so a
                // high score that arrives after destruction never touches the label.
                if (this == null)
                {
                    return;
                }

                highScoreLabel.text = score.ToString();
            });
    }
    
    private void HandleOnNoUserFeedbackChanged(bool obj)
    {
        // The bool argument is ignored. Visibility is recomputed from both controllers' current
        // state.
        HandleOnPlayStatusChanged(MainGameplayController.Instance.PlaybackState);
    }

    private void OnDisable()
    {
        MainGameplayController.OnPlayStatusChanged -= HandleOnPlayStatusChanged;
        AdLessonController.OnNoUserFeedbackChanged -= HandleOnNoUserFeedbackChanged;
    }
    
    private void HandleOnPlayStatusChanged(PlaybackState playbackState)
    {
        bool showUserFeedback = !AdLessonController.Instance.NoFeedbackToUser;
        // The multiplier is shown only while playing with feedback on. The score labels depend
        // only on the feedback setting.
        bool showMultiplier = playbackState == PlaybackState.Playing && showUserFeedback;
        
        multiplier.SetActive(showMultiplier);
        scoreLabels.SetActive(showUserFeedback);
    }
    
    private void SetupMultiplierBarUI()
    {
        // Five bars, matching the fixed count of 5 used when coloring the bars.
        multiplierBarUI.SetBarCount(5);
        multiplierBarUI.RepositionBars();
        
        for (int i = 0; i < 5; ++i)
        {
            multiplierBarUI.SetBarHeight(i, 32);
        }
    }
    
    private void OnDestroy()
    {
        // The handlers were added only if Start got past its wait, and the instance may already be
        // gone, so both are checked before removing them.
        if (ScoringHandler.Instance != null && ScoringHandler.Instance.ScoreCalculator != null)
        {
            ScoringHandler.Instance.ScoreCalculator.TotalScoreChanged -= ScoreCalculator_ScoreChanged;
            ScoringHandler.Instance.ScoreCalculator.MultiplierChanged -= ScoreCalculator_MultiplierChanged;
            ScoringHandler.Instance.ScoreCalculator.MultiplierChanged -= ScoreCalculator_PointsChanged;
            ScoringHandler.Instance.ScoreCalculator.PointsChanged -= ScoreCalculator_PointsChanged;
        }
    }
}
