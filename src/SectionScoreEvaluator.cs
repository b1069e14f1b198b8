/*
 * Scores one time range of an exercise and reports the average once playback has passed the
 * range's end. After StartEvaluation subscribes to an evaluator's event stream, each event lying
 * wholly inside the range adds 1 for success or 0 for failure, and each event counts only once.
 * The first Update past the range end that finds at least one score calls OnEvaluationResult with
 * the mean.
 */
using Drasaren.WelEvaluator;
using UniRx;
using Privaren.Utilities;
using System;
using System.Collections.Generic;
public class SectionScoreEvaluator : IEvaluationTask
{
    private const float MaxScore = 1f;
    private bool resultReported;
    private readonly HashSet<ExerciseEvent> evaluatedEvents = new HashSet<ExerciseEvent>();
    private readonly List<float> scores = new List<float>(20);
    private readonly UniRx.CompositeDisposable subscriptions = new UniRx.CompositeDisposable();
    
    public SectionScoreEvaluator(TimeRange evaluationRange, Action<float> onEvaluationResult)
    {
        EvaluationRange = evaluationRange;
        OnEvaluationResult = onEvaluationResult;
        Reset();
    }

    public TimeRange EvaluationRange
    {
        get;
        protected set;
    }

    public Action<float> OnEvaluationResult
    {
        get;
        protected set;
    }

    public void Reset()
    {
        evaluatedEvents.Clear();
        scores.Clear();
        resultReported = false;
    }

    public void StartEvaluation(WelEvaluator evaluator)
    {
        // Clearing first drops any earlier subscription, so starting again does not receive each
        // event twice.
        subscriptions.Clear();
        evaluator.EventEvaluated.Subscribe(OnEventEvaluated).AddTo(subscriptions);
    }

    public void Update(TimeSpan playbackTime)
    {
        // Playback must be strictly past the end. While there are no scores yet, later Updates
        // keep checking.
        if (resultReported || playbackTime <= EvaluationRange.End)
        {
            return;
        }

        int count = scores.Count;
        if (count > 0 && OnEvaluationResult != null)
        {
            resultReported = true;
            var sum = 0f;
            for (int i = 0; i < scores.Count; i++)
            {
                sum += scores[i];
            }

            // Three successes and one failure give 3 / 4 = 0.75.
            OnEvaluationResult(sum / (float)count);
        }
    }

    private void OnEventEvaluated(EventSuccessAndTiming result)
    {
        ExerciseEvent key = result.Event;
        bool alreadyEvaluated = evaluatedEvents.Contains(key);
        bool inRange = EvaluationRange.Contains(result.Event.Time.Start) && EvaluationRange.Contains(result.Event.Time.End);
        if (inRange && !alreadyEvaluated && !resultReported)
        {
            float score = result.Success ? 1f : 0f;
            scores.Add(score);
            evaluatedEvents.Add(key);
        }
    }
}
