using System;
using UniRx;

/// <summary>
/// Ball visibility inside the highway track.
/// </summary>
public class BallVisibilityAnnotationProcessor : AnnotationProcessingBase
{
    private const string ShowBallPrefix = "/showball";
    private const string HideBallPrefix = "/hideball";

    private readonly IObserver<bool> _visibilityObserver;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="visibilityObserver"> Observer to subscribe for each visibility change. </param>
    public BallVisibilityAnnotationProcessor(IObserver<bool> visibilityObserver)
    {
        _visibilityObserver = visibilityObserver;
        _prefixes = new[] { ShowBallPrefix, HideBallPrefix };
    }

    /// <summary>
    /// Event triggered when current annotation index changes.
    /// </summary>
    protected override void CurrentIndexChanged()
    {
        // No current annotation, before the first one or after a reset, counts as visible,
        // matching the property's initial true.
        string currentAnnotation = null;
        if (CurrentAnnotation != null)
        {
            currentAnnotation = CurrentAnnotation.Value.Annotation;
        }

        // default visibility, when null is assigned as a current annotation
        if (currentAnnotation == null || currentAnnotation.StartsWith(ShowBallPrefix))
        {
            _visibilityObserver.OnNext(true);
        }
        else if (currentAnnotation.StartsWith(HideBallPrefix))
        {
            _visibilityObserver.OnNext(false);
        }
    }
}
