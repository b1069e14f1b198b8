/// <summary>
/// Settings of the user that come from the remote variables. The chord chart's evaluation mode is the
/// remote int Retention.ChordChartEvaluationMode (default 2), read as ChordChartEvaluationModeE.
/// </summary>
public class UserSettingsManager
{
	public static readonly UserSettingsManager Instance = new UserSettingsManager();

	/// <summary>
	/// The values of the remote setting the callers name: 0 plays the chart without evaluation (the
	/// None of EvaluatedPlaybackController), 2 (the default) flashes played chords but not again once
	/// timing feedback was given.
	/// </summary>
	public enum ChordChartEvaluationModeE
	{
		None = 0,
		ShowChordsWithoutTimingFeedback = 2,
	}

	public ChordChartEvaluationModeE ChordChartEvaluationMode
	{
		get { return (ChordChartEvaluationModeE)(int)VariableDeclarations.Retention.ChordChartEvaluationMode; }
	}
}
