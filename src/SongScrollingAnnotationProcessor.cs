using System;
using LanleTor;
using UniRx;

/// <summary>
/// Song scrolling on highway track can be stopped with the annotations.
/// Example: song annotation "/noscrolling" will lock song instance position to current value.
/// Use "/continuescrolling" annotation to turn on scrolling.
/// </summary>
public class SongScrollingAnnotationProcessor : AnnotationProcessingBase
{
    private CameraControl _cameraControl;
    private const string StopCameraPrefix = "/noscrolling";
    private const string ContinueCameraPrefix = "/continuescrolling";

    /// <summary>
    /// Constructor.
    /// </summary>
    public SongScrollingAnnotationProcessor(CameraControl cameraControl)
    {
        _prefixes = new[] { StopCameraPrefix, ContinueCameraPrefix };
        _cameraControl = cameraControl;
    }

    /// <summary>
    /// Event triggered when current annotation index changes.
    /// </summary>
    protected override void CurrentIndexChanged()
    {
        if (CurrentAnnotation == null)
        {
            // With no current annotation scrolling resumes, but the offset is left as it is.
            _cameraControl.SetCameraStopped(false);
            return;
        }

        var currentAnnotation = CurrentAnnotation.Value;
        if (currentAnnotation.Annotation.StartsWith(StopCameraPrefix))
        {
            // The offset is the number after /noscrolling, or zero when that text is not a number.
            _cameraControl.SetCameraStopped(true);
            _cameraControl.SetCameraOffset(GetPlaybackTimeFromAnnotation(currentAnnotation, StopCameraPrefix));
        }
        else if (currentAnnotation.Annotation.StartsWith(ContinueCameraPrefix))
        {
            // Clears the offset as well as resuming scrolling.
            _cameraControl.ResetAll();
        }
    }
}
