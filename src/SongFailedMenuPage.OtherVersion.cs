/*
 * Shows the song-failed page: Show creates the page, stores the song, exercise data and progress,
 * fills it in and opens it. Filling sets the upper-case title, starts the percentage at 0 and
 * moves it to the progress after 0.3 seconds, plays fail sounds and lets the suggestion manager
 * pick a suggestion. ExecuteSuggestedAction opens audio troubleshooting or the tuner, and for any
 * other suggestion, TryAgain included, closes the page and restarts the song in normal mode.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class SongFailedMenuPage : AnimatedMenuPage<SongFailedMenuPage>
{
    public ExerciseData ExerciseData { get; private set; }
    public TSConMusicData SongData { get; private set; }
    public float Progress { get; private set; }

    public Text Title;
    public PercentageDisplayController PercentageDisplayController;
    public SongFailedSuggestionManager SongFailedSuggestionManager;

    public static void Show(TSConMusicData songData, ExerciseData exerciseData, float progress)
    {
        CreateInstance(null);
        Instance.ShowInstance(songData, exerciseData, progress);
    }

    private void ShowInstance(TSConMusicData songData, ExerciseData exerciseData, float progress)
    {
        SongData = songData;
        ExerciseData = exerciseData;
        Progress = progress;

        Populate();

        Open();
    }

    private void Populate()
    {
        Title.text = SongData.Title.ToUpper();
        PercentageDisplayController.Reset(0f, true);
        CoroutineHelper.PerformActionWithDelay(this, 0.3f, () =>
        {
            // Progress is scaled by 100 for display, so 0.42 shows as 42.
            PercentageDisplayController.Reset(Progress * 100, false);
        });
        SongFailedSuggestionManager.PlayFailSounds();
        SongFailedSuggestionManager.DoSongFeedback(this);
    }

    /// <summary>
    /// Does nothing if the page was never created.
    /// </summary>
    public static void Hide()
    {
        if (Instance == null)
            return;

        Instance.Close();
    }

    public void ExecuteSuggestedAction(SuggestionManager.LoginSuggestion suggestion)
    {
        switch (suggestion)
        {
            case SuggestionManager.LoginSuggestion.TroubleshootAudio:
                TroubleshootMenu<TroubleshootInputMenu>.Show(null);
                break;
            case SuggestionManager.LoginSuggestion.OpenTuner:
                SingletonBehaviour<MainGameplayController>.Instance.OpenTuner(true);
                break;
            default:
                Replay();
                OnBackPressed();
                break;
        }
    }

    private void Replay()
    {
        Close();

        MenuFlow.StartSong(SongData, null, false, false, false, false, GameplayMode.Normal, false);
    }
}
