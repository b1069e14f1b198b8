/// <summary>
/// Routes pause-menu toggles to the running playfield and the active song. True toggles the
/// playfield only, while false also pauses the song unless it has finished.
/// </summary>
public class AttachPauseToActiveSong : BaseClass {
    private readonly ActiveSong activeSong;

    public AttachPauseToActiveSong (ActiveSong activeSong) {
        this.activeSong = activeSong;
    }

    public void ShowPauseTrigger () {
        if (MenuPage<PauseMenuTrigger>.Instance == null)
            PauseMenuTrigger.Show ();
    }

    public void TogglePause (bool newValue) {
        if (newValue) {
            ResumeGamePlayfield ();
        } else {
            // A finished song makes this branch do nothing, so neither the playfield nor the song
            // is toggled.
            if (!activeSong.SongIsFinished ()) {
                ResumeGamePlayfield ();
                activeSong.Pause ();
            }
        }
    }

    /// <summary>
    /// Targets the mini-game when one exists, otherwise the main gameplay controller, then plays a
    /// click sound.
    /// </summary>
    private static void ResumeGamePlayfield () {
        if (MiniGameMain.Instance != null)
            MiniGameMain.Instance.TogglePause ();
        else
            MainGameplayController.Instance.TogglePause ();
        Sounds.PlayMenuSound (Sounds.MenuSound.BUTTON_CLICK, 1f, false);
    }
}
