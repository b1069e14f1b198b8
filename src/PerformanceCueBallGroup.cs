/*
 * Turns /showball and /hideball annotations into values on the ball visibility subject. The ball
 * is shown when the current annotation is a show cue or when no annotation is current, and hidden
 * after a hide cue.
 */
using UniRx;

public class PerformanceCueBallGroup : AnnotationGroup {
    private const string ShowBallPrefix = "/showball";
    private const string HideBallPrefix = "/hideball";

    private readonly BehaviorSubject<bool> ballVisible;

    public PerformanceCueBallGroup(BehaviorSubject<bool> ballVisible) {
        this.ballVisible = ballVisible;
        annotationPrefixes = new string[] {ShowBallPrefix, HideBallPrefix};
    }

    protected override void CurrentIndexChanged() {
        string annotation = null;

        if (CurrentAnnotation.HasValue) {
            annotation = CurrentAnnotation.Value.Annotation;
        }

        if (annotation == null || annotation.StartsWith(ShowBallPrefix)) {
            ballVisible.OnNext(true);
        }
        else if (annotation.StartsWith(HideBallPrefix)) {
            ballVisible.OnNext(false);
        }
    }
}
