/// <summary>
/// Holds the task the player is on while something else takes the screen (a tutorial script's video):
/// when the gameplay on screen is playing that task, its playback is paused and the player resumes it
/// from the pause menu.
/// </summary>
public static class HighlightsSystem
{
    public static void PauseTask(Task task)
    {
        MainGameplayController gameplay = MainGameplayController.Instance;
        if (gameplay != null && MissionManager.CurrentTask == task)
        {
            gameplay.Pause();
        }
    }
}
