/// <summary>
/// Exposes an optional time range for an evaluation loop; null means none.
/// </summary>
public interface IEvaluationLoop
{
	TimeRange? EvaluationLoopRange { get; }

}
