/// <summary>
/// Stops or resumes camera scrolling as the current annotation changes. A /noscrolling annotation
/// stops the camera and pins its offset to that annotation's playback time, and /continuescrolling
/// resets the camera.
/// </summary>
public class ScrollingAnnotationHandler : AnnotationProcessingBase
{
    private CameraControl scroller;
    private const string NoScrollingPrefix = "/noscrolling";
    private const string ContinueScrollingPrefix = "/continuescrolling";
    public ScrollingAnnotationHandler(CameraControl scroller)
    {
        _prefixes = new[] { NoScrollingPrefix, ContinueScrollingPrefix };
        this.scroller = scroller;
    }

    protected override void CurrentIndexChanged()
    {
        // Only having no current annotation calls SetCameraStopped(false). A /continuescrolling
        // annotation calls ResetAll instead.
        if (!CurrentAnnotation.HasValue)
        {
            scroller.SetCameraStopped(false);
            return;
        }
        ExerciseAnnotation annotation = CurrentAnnotation.Value;
        // The pinned offset comes from this same annotation, so the view holds at the point where
        // scrolling stopped.
        if (annotation.Annotation.StartsWith(NoScrollingPrefix))
        {
            scroller.SetCameraStopped(true);
            scroller.SetCameraOffset(GetPlaybackTimeFromAnnotation(annotation, NoScrollingPrefix));
        }
        else if (annotation.Annotation.StartsWith(ContinueScrollingPrefix))
        {
            scroller.ResetAll();
        }
    }
}
