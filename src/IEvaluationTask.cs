/*
 * An evaluation with a time range that starts with a WelEvaluator, advances by elapsed time, and
 * reports float results through a callback.
 */
using System;
using Drasaren.WelEvaluator;

public interface IEvaluationTask
{
	TimeRange EvaluationRange { get; }
	Action<float> OnEvaluationResult { get; }

	void Reset();

	void StartEvaluation(WelEvaluator context);

	void Update(TimeSpan deltaTime);
}
