/// <summary>
/// Carries the exercise event for a pause, whether playback is waiting, and the remaining
/// resume-line count.
/// </summary>
public struct AutoPauseArgs
{
	public bool Waiting;
	public readonly ExerciseEvent Event;

	internal readonly int RemainingResumeLineCount;

	public AutoPauseArgs(int remainingResumeLineCount, ExerciseEvent evt, bool waiting)
	{
		Waiting = waiting;
		RemainingResumeLineCount = remainingResumeLineCount;
		Event = evt;
	}
}
