/*
 * Maps the current annotation to an evaluation-disabled flag for an observer, and re-evaluates it
 * whenever the base class reports a change of current index.
 */
using UniRx;

public class EvaluationAnnotationHandler : AnnotationProcessingBase
{
    private const string DisableEvaluation = "/disableevaluation";
    private const string EnableEvaluation = "/enableevaluation";

    private readonly IObserver<bool> evaluationDisabledObserver;

    // Observes evaluation enabled or disabled annotations and outputs a boolean.
    public EvaluationAnnotationHandler(IObserver<bool> evaluationDisabledObserver)
    {
        _prefixes = new[] { EnableEvaluation, DisableEvaluation };
        this.evaluationDisabledObserver = evaluationDisabledObserver;
    }

    protected override void CurrentIndexChanged()
    {
        string annotation = null;
        if (CurrentAnnotation.HasValue)
            annotation = CurrentAnnotation.Value.Annotation;

        // No current annotation counts as enabled and sends false, while an annotation that
        // matches neither prefix sends nothing and leaves the last value in place.
        if (annotation == null || annotation.StartsWith(EnableEvaluation))
            evaluationDisabledObserver.OnNext(false);
        else if (annotation.StartsWith(DisableEvaluation))
            evaluationDisabledObserver.OnNext(true);
    }
}
