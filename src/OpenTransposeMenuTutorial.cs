/*
 * Builds a one-step tutorial that points at the given button and ends on its first click, passing
 * the supplied callback to the step as its completion action.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


public class OpenTransposeMenuTutorial : TutorialStepsBase
{
    private List<TutorialStep> steps;
    
    private Button transposeButton;
    
    private System.Func<Button> transposeButtonProvider;
    
    private System.Action onCompleted;

    public OpenTransposeMenuTutorial(Button transposeButton, System.Action onCompleted)
    {
        this.transposeButton = transposeButton;
        this.onCompleted = onCompleted;
        // Runs after both fields are set, because the step reads them as it is built.
        DefineTutorialSteps();
    }
    
    public override List<TutorialStep> Steps => steps;

    protected override void DefineTutorialSteps()
    {
        steps = new List<TutorialStep>
        {
            new TutorialStep("Open up the Transpose menu.",
                transposeButton.gameObject,
                TutorialStep.Position.Left, false, WaitForTransposeButtonClick(), null, onCompleted, 0.5f)
        };
    }

    private IObservable<Unit> WaitForTransposeButtonClick()
    {
        // Defer hooks the click stream only when something subscribes; Take(1) completes on the
        // first click, mapped to Unit.
        return from _ in Observable.Defer(() =>
            from __ in transposeButton.OnClickAsObservable().Take(1) select Unit.Default)
            select Unit.Default;
    }
}
