/*
 * Turns a chase-note event into a command that shows the chase voice note when it runs and hides
 * the minigame area when cleared or cancelled. While the event is active, Update watches the video
 * clock against the absolute PauseTimes list and presses the player's pause button once as each
 * pause time is crossed.
 */
using System.Collections.Generic;

public class ChaseNoteCommand : InteractiveVideoMenuPage.ICommand
{
    public List<System.TimeSpan> PauseTimes;
    
    private System.TimeSpan previousTime;
    private int lastPauseTime;
    private bool pauseOffsetsEnabled = true;

    public TrainingPianoRollStepVisualization ChaseNotedata { get; set; }
    public TimeRange ActiveTimeRange { get; set; }
    public System.TimeSpan LoopStart { get; set; }
    public System.TimeSpan LoopDuration { get; set; }
    public bool HasLoop { get; set; }

    public void ExecuteEvent(InteractiveVideoMenuPage page)
    {
        page.SetupChaseVoiceNote(ChaseNotedata);
    }

    public void ClearEvent(InteractiveVideoMenuPage page)
    {
        page.DisableMinigameArea();
    }

    public void Update(System.TimeSpan videoTime, InteractiveVideoMenuPage page)
    {
        // The first branch fires only on the update where the clock crosses the current pause
        // time, i.e. previous <= pause < now. The next update, with the clock already past it,
        // advances the index instead. For example, with PauseTimes [5s, 8s]: going 4.9s→5.1s
        // pauses, the next call moves to 8s, and after 8s is crossed the index is pinned to the
        // last entry and advancing stops.
        if (PauseTimes.Count > 0 && previousTime <= PauseTimes[lastPauseTime] && videoTime > PauseTimes[lastPauseTime])
            page.UIVideoPlayer.OnPauseButtonPressed();
        else if (pauseOffsetsEnabled && PauseTimes.Count > 0 && videoTime > PauseTimes[lastPauseTime])
        {
            lastPauseTime++;
            if (lastPauseTime >=PauseTimes.Count)
            {
                lastPauseTime = PauseTimes.Count - 1;
                pauseOffsetsEnabled = false;
            }
        }
        
        previousTime = videoTime;
    }

    public void CancelEvent(InteractiveVideoMenuPage page)
    {
        page.DisableMinigameArea();
    }
}
