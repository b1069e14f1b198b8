/*
 * Reports through an observer whether the parsed annotations contain any tutorial marker,
 * regardless of playback position.
 */
using System.Collections.Generic;
using UniRx;

public class TutorialAnnotationHandler : AnnotationProcessingBase
{
    private const string Tutorial = "/tutorial";
    private readonly IObserver<bool> tutorialObserver;

    public TutorialAnnotationHandler(IObserver<bool> tutorialObserver)
    {
        _prefixes = new[] { Tutorial };
        this.tutorialObserver = tutorialObserver;
    }

    public override void ParseAnnotations(List<ExerciseAnnotation> annotations)
    {
        // Sends false before each parse so that a list without markers clears an earlier true.
        tutorialObserver.OnNext(false);
        base.ParseAnnotations(annotations);

        if (Annotations.Count > 0)
            tutorialObserver.OnNext(true);
    }

    protected override void CurrentIndexChanged()
    {
    }
}
