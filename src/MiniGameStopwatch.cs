/*
 * Measures active play time, which stops and resumes as game screens open and close, alongside
 * total elapsed time. The constructor starts timing and hooks Stop, Start and Reset to static menu
 * events. Dispose must be called to unhook them, since those static events keep this instance
 * referenced. All times come from the given scheduler, so a test scheduler can drive it.
 */
using System;
using UnityEngine;
using UniRx;

public class MiniGameStopwatch : IDisposable
{
    /// <summary>
    /// Defaults to Stopped, so the Start call in the constructor takes effect.
    /// </summary>
    private MiniGameStopwatch.State state;
    private DateTimeOffset createdAt;
    private DateTimeOffset lastStartedAt;
    private TimeSpan duration;
    private IScheduler scheduler;

    public MiniGameStopwatch(IScheduler scheduler = null)
    {
        this.scheduler = (scheduler ?? (IScheduler) Scheduler.Immediate);
        this.Duration = TimeSpan.Zero;
        this.createdAt = this.scheduler.Now;
        this.Start();
        MiniGameMain.OnShow_PauseMenu += new MiniGameMain.PointerHandler(this.Stop);
        MiniGameMain.OnResume_Pressed += new MiniGameMain.PointerHandler(this.Start);
        MiniGamePresentMenu.OnShowPresentScreen += new System.Action(this.Stop);
        MiniGamePresentMenu.OnHidePresentScreen += new System.Action(this.Start);
        MiniGameDescription.OnDescriptionShow += new MiniGameDescription.DescriptionEvent(this.Stop);
        MiniGameDescription.OnDescriptionHide += new MiniGameDescription.DescriptionEvent(this.Start);
        MiniGameEndMenu.OnShowEndScreen += new System.Action(this.Stop);
        MiniGameEndMenu.OnRestart_Pressed += new System.Action(this.Reset);
        PauseMenuPage.OnRestart_Pressed += new System.Action(this.Reset);
    }

    public TimeSpan Duration
    {
        get
        {
            // While running, adds the live span to the banked total: 5 s banked plus a start 2 s
            // ago gives 7 s.
            return this.state
                    == MiniGameStopwatch.State.Stopped ? this.duration : this.duration + (this.scheduler.Now - this.lastStartedAt);
        }
        private set
        {
            this.duration = value;
        }
    }

    public TimeSpan TotalDuration
    {
        get
        {
            // Counts stopped time too, measured from construction or the last Reset.
            return this.scheduler.Now - this.createdAt;
        }
    }

    public void Dispose()
    {
        // Removal matches by target and method, so these fresh delegates unhook the ones added in
        // the constructor.
        MiniGameMain.OnShow_PauseMenu -= new MiniGameMain.PointerHandler(this.Stop);
        MiniGameMain.OnResume_Pressed -= new MiniGameMain.PointerHandler(this.Start);
        MiniGamePresentMenu.OnShowPresentScreen -= new System.Action(this.Stop);
        MiniGamePresentMenu.OnHidePresentScreen -= new System.Action(this.Start);
        MiniGameDescription.OnDescriptionShow -= new MiniGameDescription.DescriptionEvent(this.Stop);
        MiniGameDescription.OnDescriptionHide -= new MiniGameDescription.DescriptionEvent(this.Start);
        MiniGameEndMenu.OnShowEndScreen -= new System.Action(this.Stop);
        MiniGameEndMenu.OnRestart_Pressed -= new System.Action(this.Reset);
        PauseMenuPage.OnRestart_Pressed -= new System.Action(this.Reset);
    }

    public void Start()
    {
        // Repeated Start calls keep the first start time instead of dropping running time.
        if (this.state == MiniGameStopwatch.State.Started)
        {
            return;
        }

        this.state = MiniGameStopwatch.State.Started;
        this.lastStartedAt = this.scheduler.Now;
    }

    public void Stop()
    {
        if (this.state
            == MiniGameStopwatch.State.Stopped)
        {
            return;
        }

        // The state must change before adding, or the getter would count the running span twice.
        this.state = MiniGameStopwatch.State.Stopped;
        this.Duration += this.scheduler.Now - this.lastStartedAt;
    }

    public void Reset()
    {
        this.Duration = TimeSpan.Zero;
        this.createdAt = this.scheduler.Now;
        // Set here because Start returns early when the stopwatch is already running.
        this.lastStartedAt = this.scheduler.Now;
        this.Start();
    }

    private enum State
    {
        Stopped,
        Started,
    }
}
