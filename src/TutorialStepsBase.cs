/*
 * Shape of a tutorial: a step list that subclasses build in DefineTutorialSteps.
 */
using System.Collections.Generic;
using UniRx;


public abstract class TutorialStepsBase
{
    public abstract List<TutorialStep> Steps { get; }

    protected abstract void DefineTutorialSteps();
}
