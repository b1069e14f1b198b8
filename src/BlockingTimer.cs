/*
 * Suppresses repeated actions for a time window: Block() sets a deadline on an always-running
 * stopwatch, and IsBlocked() reports true until elapsed time passes it.
 */
using System;
using System.Diagnostics;

public class BlockingTimer
{
    readonly TimeSpan _blockingDuration;
    readonly Stopwatch _timer;
    TimeSpan _lastBlocked = TimeSpan.Zero;
    
    public BlockingTimer(TimeSpan? blockingDuration = null)
    {
        _blockingDuration = blockingDuration ?? TimeSpan.FromSeconds(0.5f);
        _timer = new Stopwatch();
        _timer.Start();
    }
    
    public bool IsBlocked()
    {
        return _timer.Elapsed < _lastBlocked;
    }
    
    public void Block()
    {
        // Calling again while blocked moves the deadline to now plus the duration, without
        // stacking.
        _lastBlocked = _timer.Elapsed + _blockingDuration;
    }
}
