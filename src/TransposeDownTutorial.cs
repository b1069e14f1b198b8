/*
 * Builds a one-step tutorial that points at the minus button and ends after it is clicked twice,
 * passing the supplied callback to the step as its completion action.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


public class TransposeDownTutorial : TutorialStepsBase
{
    private List<TutorialStep> steps;

    private Button transposeDownButton;
    
    private System.Action onCompleted;

    public TransposeDownTutorial(Button transposeDownButton, System.Action onCompleted)
    {
        this.transposeDownButton = transposeDownButton;
        this.onCompleted = onCompleted;
        // Runs last so the step sees the assigned button and callback.
        DefineTutorialSteps();
    }
    
    public override List<TutorialStep> Steps => steps;

    protected override void DefineTutorialSteps()
    {
        steps = new List<TutorialStep>
        {
            new TutorialStep("Tap the minus button 2 times to transpose the song down by 2 steps.",
                transposeDownButton.gameObject,
                TutorialStep.Position.Left, false, WaitForTwoDownClicks(), null, onCompleted, 0.5f)
        };
    }

    private IObservable<Unit> WaitForTwoDownClicks()
    {
        return from _ in Observable.Defer(() =>
                from __ in transposeDownButton.OnClickAsObservable().Buffer(2, 1).Take(1) select Unit.Default)
            select Unit.Default;
    }
}
