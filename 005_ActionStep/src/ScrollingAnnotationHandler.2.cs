/// <summary>
/// Reacts to /noscrolling and /continuescrolling. Other annotations leave the scroller unchanged.
/// </summary>
public class ScrollingAnnotationHandler : IOIRDGB
{
    private GMCbfaf scroller;
    private const string NoScrollingPrefix = "/noscrolling";
    private const string ContinueScrollingPrefix = "/continuescrolling";
    public ScrollingAnnotationHandler(GMCbfaf scroller)
        : base(NoScrollingPrefix, ContinueScrollingPrefix)
    {
        this.scroller = scroller;
    }

    protected override void CurrentIndexChanged()
    {
        // Only having no current annotation calls KMHREcA(false). A /continuescrolling annotation
        // calls VBBAYJA instead.
        if (!CurrentAnnotation.HasValue)
        {
            scroller.KMHREcA(false);
            return;
        }
        ExerciseAnnotation annotation = CurrentAnnotation.Value;
        if (annotation.Annotation.StartsWith(NoScrollingPrefix))
        {
            scroller.KMHREcA(true);
            scroller.ACebLMf(IOIRDGB.fEGSXBB(annotation, NoScrollingPrefix));
        }
        else if (annotation.Annotation.StartsWith(ContinueScrollingPrefix))
        {
            scroller.VBBAYJA();
        }
    }
}
