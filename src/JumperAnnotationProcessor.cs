/*
 * Keeps jump, skip and endskip annotations, pairs each skip with the next endskip when parsing,
 * and when playback reaches one either moves the camera offset (jump) or seeks the audio to the
 * paired endskip and takes the offset from it. ParseAnnotations must run before playback updates
 * so the pair map exists.
 */
using System;
using System.Collections.Generic;
using LanleTor;
using UniRx;

/// <summary>
/// Song annotations parser, that handles jump annotation.
/// </summary>
/// <example>
/// /jump 10.0 track_name
/// </example>
public class JumperAnnotationProcessor : AnnotationProcessingBase
{
    private const string JumpPrefix = "/jump";
    private const string SkipPrefix = "/skip";
    private const string EndSkipPrefix = "/endskip";

    private const string UnpairedAnnotationsError = "/skip and /endskip annotations are not paired correctly";
	private readonly CameraControl _cameraControl;

    /// <summary>
    /// Annotation to annotation map.
    /// / skip annotation / endskip annotation
    /// </summary>
    private Dictionary<ExerciseAnnotation, ExerciseAnnotation> _skipMap;
    private TimeSpan _activeTrackMusicPositionAtSkipStart;

    /// <summary>
    /// Constructor.
    /// </summary>
    public JumperAnnotationProcessor(CameraControl cameraControl)
    {
        _prefixes = new[]{ JumpPrefix, SkipPrefix, EndSkipPrefix };
        _cameraControl = cameraControl;
    }
    
    /// <summary>
    /// Parse annotations from given container. 
    /// </summary>
    /// <param name="annotations"> Container with song annotations. </param>
    public override void ParseAnnotations(List<ExerciseAnnotation> annotations)
    {
        // The base call fills the filtered Annotations list, while the pairing below walks the
        // full input list.
        base.ParseAnnotations(annotations);

        _skipMap = new Dictionary<ExerciseAnnotation, ExerciseAnnotation>();
        var enumerator = annotations.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var item = enumerator.Current;
            // An endskip met here has no open skip before it, so parsing fails.
            if (item.Annotation.StartsWith(EndSkipPrefix))
            {
                throw new AnnotationException(UnpairedAnnotationsError);
            }
            if (item.Annotation.StartsWith(SkipPrefix))
            {
                var foundEndSkip = false;
                // This loop shares the outer enumerator, so everything up to the matching endskip
                // is consumed; for /skip, /jump, /endskip, /endskip the first pair is stored and
                // the second endskip throws.
                while (enumerator.MoveNext())
                {
                    var endSkipItem = enumerator.Current;
                    if (endSkipItem.Annotation.StartsWith(EndSkipPrefix))
                    {
                        // Dictionary.Add throws if an equal skip annotation is already a key.
                        _skipMap.Add(item, endSkipItem);

                        foundEndSkip = true;
                        break;
                    }
                }

                if (!foundEndSkip)
                {
                    throw new AnnotationException(UnpairedAnnotationsError);
                }
            }
        }
    }

    /// <summary>
    /// Event triggered when current annotation index changes.
    /// </summary>
    protected override void CurrentIndexChanged()
    {
        if (CurrentAnnotation == null)
        {
            return;
        }

        var current = CurrentAnnotation.Value;
        if (current.Annotation.StartsWith(JumpPrefix))
        {
            _cameraControl.SetCameraOffset(GetPlaybackTimeFromAnnotation(current, JumpPrefix));
        }
        else if (current.Annotation.StartsWith(SkipPrefix))
        {
            // Each skip reached here was paired during parsing, because an unpaired one makes
            // ParseAnnotations throw.
            LanleTor.Instance.GetExerciseAudioTrack().SeekPlaybackPosition(_skipMap[current].Time, true, true);

            // The offset comes from the endskip's number, so "/endskip 2.5" gives 2.5 seconds, and
            // text that does not parse gives zero.
            _cameraControl.SetCameraOffset(GetPlaybackTimeFromAnnotation(_skipMap[current], EndSkipPrefix));
        }
    }
}
