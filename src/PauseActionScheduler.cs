using System;
using System.Collections.Generic;

/*
	Utility class to call actions at an arbitrary time.
*/
public class PauseActionScheduler {

	/// The pause time when the action should be invoked.
    public List<TimeSpan> PauseTimes = null;

	/// The action should be invoked.
    public List<string> Actions = null;

    private TimeSpan previousTime = TimeSpan.Zero;

    private int currentIndex = 0;

    private Action<string> actionCallback = null;

    private Action finishedCallback = null;

    private bool isActive = true;

    public void SetCallbacks(Action<string> action, Action onFinished) {
        actionCallback = action;
        finishedCallback = onFinished;
    }

	/// Update with the current time.
    public void Update(TimeSpan currentTime) {
        // PauseTimes must be set before Update is called. An empty list never fires an action or
        // the finished callback.
        if (isActive && PauseTimes.Count > 0) {
            // An action fires only on the update where time crosses from at-or-before the pause to
            // after it. The index advances on a later update.
            if (previousTime <= PauseTimes[currentIndex] && currentTime > PauseTimes[currentIndex]) {
                if (actionCallback != null && currentIndex < Actions.Count) {
                    actionCallback(Actions[currentIndex]);
                }
            } else if (PauseTimes.Count > 0 && currentTime > PauseTimes[currentIndex]) {
                currentIndex++;
                if (currentIndex >= PauseTimes.Count) {
                    // The index is clamped to the last entry so PauseTimes[currentIndex] stays in
                    // range once the scheduler finishes.
                    currentIndex = PauseTimes.Count - 1;
                    isActive = false;

                    if (finishedCallback != null) {
                        finishedCallback();
                    }
                }
            }
        }

        // This is stored even while inactive, so crossing detection after a Seek compares against
        // the latest time.
        previousTime = currentTime;
    }

	/// Moves to the first pause time that lies after the given time and reactivates the scheduler.
	public void Seek(TimeSpan time) {
		// If no pause lies after the given time, the index and active state are left unchanged.
		for (int i = 0; i < PauseTimes.Count; i++) {
			if (time < PauseTimes[i]) {
				currentIndex = i;
				isActive = true;
				break;
			}
		}
	}
}
