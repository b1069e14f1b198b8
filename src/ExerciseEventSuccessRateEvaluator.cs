/*
 * Averages the pass/fail outcomes of evaluated exercise events into a success rate for one time
 * range and reports it once through OnEvaluationResult. StartEvaluation replaces any earlier
 * subscription with one to the evaluator's EventEvaluated stream. Each event lying wholly inside
 * the range counts once, as 1 or 0. Update, fed the current time, reports the mean after the range
 * ends, and Reset clears state for another pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UniRx;

using Privaren.Utilities;


public class ExerciseEventSuccessRateEvaluator : IEvaluationTask {
	public ExerciseEventSuccessRateEvaluator (TimeRange evaluationRange, Action<float> onEvaluationResult) {
		EvaluationRange = evaluationRange;
		OnEvaluationResult = onEvaluationResult;
		Reset();
	}
	public TimeRange EvaluationRange { get; protected set;}
	public Action<float> OnEvaluationResult { get;protected  set;}
	private const float SuccessValue = 1;
	private bool resultReported;
	private readonly HashSet<ExerciseEvent> evaluatedEvents = new HashSet<ExerciseEvent>();
	private readonly List<float> results = new List<float>(20);
	private readonly UniRx.CompositeDisposable subscriptions = new UniRx.CompositeDisposable();
	~ExerciseEventSuccessRateEvaluator () {
		subscriptions.Clear();
	}
	public void Reset () {
		evaluatedEvents.Clear();
		results.Clear();
		resultReported = false;
	}
	public void StartEvaluation (Drasaren.WelEvaluator.WelEvaluator evaluator) {
		subscriptions.Clear();
		evaluator.EventEvaluated.Subscribe(OnEventEvaluated).AddTo(subscriptions);
	}
	public void Update (TimeSpan currentTime) {
		// Reporting waits until time is strictly past the range end and at least one result
		// exists; outcomes 1, 0, 1 report 2/3.
		if (resultReported || currentTime <= EvaluationRange.End)
			return;
		int count = results.Count;
		if (count > 0 && OnEvaluationResult != null) {
			resultReported = true;
			float sum = 0;
			for (int i = 0; i < results.Count; i++)
				sum += results[i];
			OnEvaluationResult(sum/count);
		}
	}
	private void OnEventEvaluated (Drasaren.WelEvaluator.EventSuccessAndTiming result) {
		bool alreadyEvaluated = evaluatedEvents.Contains (result.Event);
		bool inRange =
			EvaluationRange.Contains (result.Event.Time.Start) &&
			EvaluationRange.Contains (result.Event.Time.End);
		// Events straddling a range edge, repeats, and results arriving after reporting are
		// ignored.
		if (inRange && !alreadyEvaluated && !resultReported) {
			float value = result.Success ? SuccessValue : 0;
			results.Add (value);
			evaluatedEvents.Add (result.Event);
		}
	}
}
