/*
 * Shows the screen for a failed song and carries the song, exercise data and progress it was
 * opened with. Show creates the instance and then fills its title and progress display. It records
 * the failure in session metrics and stats, and hands the choice of a suggestion to
 * SongFailedSuggestionManager. That manager calls back into ExecuteSuggestedAction when its button
 * is pressed.
 */
using UnityEngine.UI;

public class SongFailedMenuPage : AnimatedMenuPage<SongFailedMenuPage>
{
    public Text Title;
    public PercentageDisplayController PercentageDisplayController;
    public SongFailedSuggestionManager SongFailedSuggestionManager;

    public ExerciseData ExerciseData { get; private set; }
    public SongData SongData { get; private set; }

    public float Progress { get; private set; }

    /// <summary>
    /// CreateInstance must run first, because ShowInstance is called through Instance.
    /// </summary>
    public static void Show(SongData songData, ExerciseData source, float progress)
    {
        CreateInstance();
        Instance.ShowInstance(songData, source, progress);
    }

    private void ShowInstance(SongData songData, ExerciseData source, float progress)
    {
        SongData = songData;
        ExerciseData = source;
        Progress = progress;

        Populate();

        Open();
    }

    private void Populate()
    {
        Title.text = SongData.Title.ToUpper();

        PercentageDisplayController.Reset();
        // The progress fraction is applied 0.3 seconds later as a percentage, e.g. 0.42 becomes
        // 42, after the display was reset to start from its base state.
        CoroutineExtensions.SafelyStartDelayedCoroutine(this, 0.3f, () =>
        {
            PercentageDisplayController.Level = Progress * 100;
        });
        
        SessionMetrics.AddCurrentSong("failed");
        
        StatsHandler.FailSong(SongData);
        
        // The fail sounds start before the feedback is chosen, and the feedback may queue a voice
        // line.
        SongFailedSuggestionManager.PlayFailSounds();
        SongFailedSuggestionManager.DoSongFeedback(this);
    }

    /// <summary>
    /// Hides the base Hide so that calling it with no page open does nothing.
    /// </summary>
    public static new void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    public void ExecuteSuggestedAction(SuggestionManager.SuggestedAction suggestedAction)
    {
        switch (suggestedAction)
        {
            case SuggestionManager.SuggestedAction.TroubleshootAudio:
                TroubleshootMenu<TroubleshootInputMenu>.Show();
                break;
            case SuggestionManager.SuggestedAction.OpenTuner:
                MainGameplayController.Instance.OpenTuner(true);
                break;
            // TryAgain and any unlisted action both replay the song and then run the back
            // handling.
            case SuggestionManager.SuggestedAction.TryAgain:
            default:
                Replay();
                OnBackPressed();
                break;
        }
    }
    
    /// <summary>
    /// Closes first, so the paywall or the replayed song opens without this page on screen.
    /// </summary>
    private void Replay()
    {
        Close();

        if (HardPaywallMenuPage.ShouldBeShown())
        {
            HardPaywallMenuPage.Show();
            return;
        }

        SongLoader.PlaySong(SongData.Song);
    }
}
