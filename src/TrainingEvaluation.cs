/*
 * Rolls per-phrase timing results up into note accuracy, then rolls note results up into a step
 * rating. TrainingPhraseStepEvaluation holds success and failed time, and TrainingNoteEvaluation
 * averages their success ratios. TrainingStepEvaluation counts completed, perfect, good and
 * skipped notes and derives accuracy, stars and completion from them. Each struct computes its
 * values once in its constructor, and the private setters keep them from being changed afterwards.
 */
using UnityEngine;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct TrainingStepEvaluation
{
    /// <summary>
    /// Every property is assigned before ComputeValues runs, because a struct constructor must
    /// fully assign itself before it calls an instance method; with a null or empty array these
    /// defaults stay, giving 1 star and 0 completion.
    /// </summary>
    public TrainingStepEvaluation(TrainingNoteEvaluation[] noteEvaluations)
    {
        StepStats = noteEvaluations;
        Stars = 1;
        Completion = 0f;
        
        Accuracy = 0f;
        NumberOfCompletedSteps = 0;
        NumberOfPerfectSteps = 0;
        NumberOfGoodSteps = 0;
        NumberOfSkippedSteps = 0;
        
        ComputeValues();
    }

    public TrainingNoteEvaluation[] StepStats { get; private set; }
    public int NumberOfCompletedSteps { get; private set; }
    public int NumberOfPerfectSteps { get; private set; }
    public int NumberOfGoodSteps { get; private set; }
    public int NumberOfSkippedSteps { get; private set; }
    public int Stars { get; private set; }
    public float Completion { get; private set; }
    public float Accuracy { get; private set; }

    const float PerfectAccuracyThreshold = 0.9f;
    void ComputeValues()
    {
        if (StepStats == null || StepStats.Length == 0)
            return;

        var numberOfSteps = StepStats.Length;
        var numberOfCompletedSteps = 0;
        var numberOfPerfectSteps = 0;
        var numberOfGoodSteps = 0;
        var numberOfSkippedSteps = 0;
        var accuracy = 0f;

        for (int i = 0; i < numberOfSteps; i++)
        {
            var stepInfo = StepStats[i];
            if (stepInfo.Completed)
            {
                // A note counts as perfect only at accuracy 1, which means no phrase in it had any
                // failed time; PerfectAccuracyThreshold is used for the stars, not here.
                if (stepInfo.Accuracy >= 1f)
                {
                    numberOfPerfectSteps++;
                }
                else
                {
                    numberOfGoodSteps++;
                }

                numberOfCompletedSteps++;
                accuracy += stepInfo.Accuracy;
            }
            else
            {
                numberOfSkippedSteps++;
            }
        }

        NumberOfCompletedSteps = numberOfCompletedSteps;
        NumberOfPerfectSteps = numberOfPerfectSteps;
        NumberOfGoodSteps = numberOfGoodSteps;
        NumberOfSkippedSteps = numberOfSkippedSteps;
        // Accuracy averages the completed notes only, so skipped notes don't lower it.
        Accuracy = (numberOfCompletedSteps > 0) ? accuracy / numberOfCompletedSteps : 0f;

        // With 5 notes, ceil(2.5) is 3: 0 to 2 completed gives 0 stars, 3 or 4 gives 2, and all 5
        // gives 3, or 4 when the average accuracy is at least 0.9.
        if (numberOfCompletedSteps < Mathf.CeilToInt(numberOfSteps / 2f))
        {
            Stars = 0;
            Completion = 0f;
        }
        else if (numberOfCompletedSteps < numberOfSteps)
        {
            Stars = 2;
            Completion = 1f;
        }
        else if (Accuracy < PerfectAccuracyThreshold)
        {
            Stars = 3;
            Completion = 1f;
        }
        else
        {
            Stars = 4;
            Completion = 1f;
        }
    }
}

[StructLayout(LayoutKind.Sequential)]
public struct TrainingNoteEvaluation
{
    public TrainingNoteEvaluation(TrainingPhraseStepEvaluation[] phraseInfo, bool completed = true)
    {
        NoteStats = phraseInfo;
        Completed = completed;
        Accuracy = 0;
        
        ComputeValues();
    }

    public TrainingPhraseStepEvaluation[] NoteStats { get; private set; }
    public bool Completed { get; private set; }
    public float Accuracy { get; private set; }

    /// <summary>
    /// Accuracy is the mean of each phrase's SuccessTime over its total time; phrases of (3,1) and
    /// (1,1) give 0.75 and 0.5, so 0.625. A null or empty array leaves it at 0.
    /// </summary>
    void ComputeValues()
    {
        if (NoteStats == null || NoteStats.Length == 0)
            return;

        var numberOfInfos = NoteStats.Length;
        var averageAccuracy = 0f;

        for (int i = 0; i < numberOfInfos; i++)
        {
            var info = NoteStats[i];
            var totalDuration = info.SuccessTime + info.FailedTime;
            averageAccuracy += info.SuccessTime / totalDuration;
        }

        Accuracy = averageAccuracy / numberOfInfos;
    }
}

public struct TrainingPhraseStepEvaluation
{
    public float SuccessTime;
    public float FailedTime;

    public TrainingPhraseStepEvaluation(float successTime, float failedTime)
    {
        SuccessTime = successTime;
        FailedTime = failedTime;
    }
}
