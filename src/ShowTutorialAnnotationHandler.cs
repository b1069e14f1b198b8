/*
 * Emits a tutorial type when the current annotation names a known tutorial after the show-tutorial
 * prefix.
 */
using UniRx;

public class ShowTutorialAnnotationHandler : AnnotationProcessingBase
{
    private const string ShowTutorial = "/showtutorial ";
    private const string TransposeMenuTutorial = "transpose_menu";

    private readonly IObserver<TutorialType> tutorialObserver;

    public ShowTutorialAnnotationHandler(IObserver<TutorialType> tutorialObserver)
    {
        _prefixes = new[] { ShowTutorial };
        this.tutorialObserver = tutorialObserver;
    }

    protected override void CurrentIndexChanged()
    {
        if (!CurrentAnnotation.HasValue)
            return;
        var annotation = CurrentAnnotation.Value.Annotation;

        // The prefix ends with a space, so a bare marker with no name never matches.
        if (annotation.StartsWith(ShowTutorial))
        {
            var tutorialName = annotation
                .Substring(ShowTutorial.Length)
                .Trim()
                ;
            // Names other than the transpose menu are trimmed but then ignored.
            if (tutorialName == TransposeMenuTutorial)
                tutorialObserver.OnNext(TutorialType.TransposeMenu);
        }
    }

    public enum TutorialType
    {
        TransposeMenu,
    }
}
