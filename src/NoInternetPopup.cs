using UnityEngine;

public class NoInternetPopup : SimpleMenuPage<NoInternetPopup>
{
    /// <summary>
    /// It seems that Unranked Matchmaking is the first case where we'll show the popup, which is
    /// extra bad because it's an operation that happens in the middle of gameplay. Since we won't
    /// know for sure whether a new version exists until then, we will take time to show the popup
    /// by setting a 7-second timeout.
    /// </summary>
    public static readonly System.TimeSpan TimeoutBeforeShowingInSeconds = System.TimeSpan.FromSeconds(7);

    /// <summary>
    /// True only when this popup did the pausing.
    /// </summary>
    private bool gameWasPaused;

    protected override void Open()
    {
        base.Open();

        gameWasPaused = false;
        PauseGameIfRunning();

		UnityEngine.Debug.LogError("Showing NoInternetPopup");
    }

    protected override void Close()
    {
        base.Close();

        // Resumes only a pause this popup caused, so a game paused elsewhere stays paused.
        if (gameWasPaused)
        {
            SingletonBehaviour<MainGameplayController>.Instance.TogglePause();
            gameWasPaused = false;
        }
    }

    private void PauseGameIfRunning()
    {
        if (SingletonBehaviour<MainGameplayController>.Instance != null && SingletonBehaviour<MainGameplayController>.Instance.IsPlaying())
        {
            SingletonBehaviour<MainGameplayController>.Instance.Pause(false);
            gameWasPaused = true;
        }
    }

    protected override void Update()
    {
        base.Update();
        // Checked every frame so gameplay that starts while the popup is open is paused too.
        PauseGameIfRunning();
    }
}
