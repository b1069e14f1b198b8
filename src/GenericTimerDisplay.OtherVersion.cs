/*
 * A text element that ticks once a second through a UniRx timer, counting a span down to zero or
 * up from zero to it. On each tick it checks for completion first. When done it hides itself,
 * stops and calls the callback, but still writes that tick's text. Begin replaces any running
 * timer, and Stop ends it.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A simple text display of a timer with various formatting options.
/// </summary>
public class GenericTimerDisplay : Text
{
    private IDisposable ticking;

    public enum Floating
    {
        CountDown = 0,
        CountUp = 1,
    }

    public bool IsRunning { get; private set; }

    public void Begin(DateTime end, Floating floating = Floating.CountDown, string prefix = null, string suffix = null, Action TimerCallback = null)
    {
        // If end is already past, the span is negative, so a countdown finishes on its first tick.
        this.Begin(end - DateTime.Now, floating, prefix, suffix, TimerCallback);
    }

    public void Begin(TimeSpan span, Floating floating = Floating.CountDown, string prefix = null, string suffix = null, Action TimerCallback = null)
    {
        TimeSpan beginning = span, step = TimeSpan.FromSeconds(-1);
        Func<TimeSpan, bool> isFinished = x => x <= TimeSpan.Zero;
        TimeSpan timerFrequency = TimeSpan.FromSeconds(1);

        switch (floating)
        {
            case Floating.CountUp:
                beginning = TimeSpan.Zero;
                step = TimeSpan.FromSeconds(1);
                isFinished = dateTime => dateTime >= span;
                break;
        }

        // The previous subscription is disposed so that two Begin calls never tick the same text
        // at once.
        Disposable.SafeDispose(ref this.ticking);
        this.ticking = Observable
            .Timer(TimeSpan.Zero, timerFrequency)
            .Subscribe(
                _ =>
            {
                // The first tick fires at once. A 3 s countdown shows 00:00:03, 02 and 01, then at
                // zero hides, stops and shows 00:00:00.
                bool isTimerComplete = isFinished(beginning);
                this.gameObject.SetActive(!isTimerComplete);
                if (isTimerComplete)
                {
                    Stop();
                    if (TimerCallback != null)
                    {
                        TimerCallback();
                    }
                }

                // Days fold into the hour field, so 1 day 2 h 5 min shows 26:05:00.
                this.text = string.Format(
                    "{0}{1:D2}:{2:D2}:{3:D2}{4}",
                    prefix,
                    beginning.Days * 24 + beginning.Hours,
                    beginning.Minutes,
                    beginning.Seconds,
                    suffix);

                beginning += step;
            })
            .AddTo(this);

        IsRunning = true;
    }

    public void Stop()
    {
        Disposable.SafeDispose(ref this.ticking);
        IsRunning = false;
    }

    protected override void Awake()
    {
        base.Awake();

        // Stay hidden until a running timer shows it.
        this.gameObject.SetActive(false);
    }
}
