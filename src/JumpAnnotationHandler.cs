/*
 * Handles /jump annotations and paired /skip…/endskip annotations. ParseAnnotations links each
 * /skip to the next /endskip and throws on bad pairing. When the current annotation changes, a
 * /jump moves the camera offset. A /skip seeks the exercise audio to its /endskip time, resets the
 * exercise there and moves the camera to match.
 */
using System.Collections.Generic;

public class JumpAnnotationHandler : AnnotationProcessingBase
{
    private const string JumpPrefix = "/jump";
    private const string SkipPrefix = "/skip";
    private const string EndSkipPrefix = "/endskip";
    private const string PairingErrorMessage = "/skip and /endskip annotations are not paired correctly";
    private readonly CameraControl scroller;
    private Dictionary<ExerciseAnnotation, ExerciseAnnotation> skipEnds;
    private System.TimeSpan skipEndTime;

    public JumpAnnotationHandler(CameraControl scroller) : base(JumpPrefix, SkipPrefix, EndSkipPrefix)
    {
        this.scroller = scroller;
    }

    public override void ParseAnnotations(List<ExerciseAnnotation> annotations)
    {
        base.ParseAnnotations(annotations);
        skipEnds = new Dictionary<ExerciseAnnotation, ExerciseAnnotation>();
        // One enumerator serves both loops, so the annotations between a /skip and its /endskip
        // are consumed without the outer loop checking them.
        using (List<ExerciseAnnotation>.Enumerator enumerator = annotations.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ExerciseAnnotation annotation = enumerator.Current;
                // An /endskip seen by the outer loop has no open /skip before it. For example,
                // /skip, /endskip, /endskip throws on the third annotation.
                if (annotation.Annotation.StartsWith(EndSkipPrefix))
                {
                    throw new AnnotationException(PairingErrorMessage);
                }

                if (annotation.Annotation.StartsWith(SkipPrefix))
                {
                    bool endFound = false;
                    while (enumerator.MoveNext())
                    {
                        ExerciseAnnotation candidate = enumerator.Current;
                        if (candidate.Annotation.StartsWith(EndSkipPrefix))
                        {
                            skipEnds.Add(annotation, candidate);
                            endFound = true;
                            break;
                        }
                    }

                    // Reaching the end of the list with a /skip still open also throws.
                    if (!endFound)
                    {
                        throw new AnnotationException(PairingErrorMessage);
                    }
                }
            }
        }
    }

    protected override void CurrentIndexChanged()
    {
        if (!CurrentAnnotation.HasValue)
        {
            return;
        }

        ExerciseAnnotation annotation = CurrentAnnotation.Value;
        if (annotation.Annotation.StartsWith(JumpPrefix))
        {
            scroller.SetCameraOffset(GetPlaybackTimeFromAnnotation(annotation, JumpPrefix));
        }
        else if (annotation.Annotation.StartsWith(SkipPrefix))
        {
            // The seek, the reset and the camera offset all use the paired /endskip, so playback
            // continues from where the skipped range ends.
            ExerciseAnnotation skipEnd = skipEnds[annotation];
            LanleTor.VfNRIWf.GetExerciseAudioTrack().SeekPlaybackPosition(skipEnd.Time, true, false);
            LanleTor.Instance.GetExerciseSong().ResetExerciseAtPlaybackPosition(false);
            scroller.SetCameraOffset(GetPlaybackTimeFromAnnotation(skipEnd, EndSkipPrefix));
        }
    }
}
