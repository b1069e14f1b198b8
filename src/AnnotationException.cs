using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UniRx;

/// <summary>
/// Exception class used to represent annotations parsing error.
/// </summary>
public class AnnotationException : Exception
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="details"> Error details. </param>
    public AnnotationException(string details)
        : base(String.Format("Error when parsing song annotations.\n{0}", details))
    {}
}

/// <summary>
/// Base class for annotation processors, that handles parsing and reaction of specific annotations.
/// </summary>
public abstract class AnnotationProcessingBase
{
    /// <summary>
    /// String prefixes, that are used for parsing the annotations.
    /// </summary>
    protected string[] _prefixes;

    /// <summary>
    /// Written just before the search so the predicate built in the constructor compares against
    /// the current position.
    /// </summary>
    private TimeSpan _previousPlaybackPosition;
    private readonly Predicate<ExerciseAnnotation> _isCurrentIndex;

    /// <summary>
    /// Constructor.
    /// </summary>
    protected AnnotationProcessingBase()
    {
        Annotations = new List<ExerciseAnnotation>();
        // Built once; it reads _previousPlaybackPosition instead of capturing a position on each
        // call.
        _isCurrentIndex = annotation => annotation.Time <= _previousPlaybackPosition;
    }


    /// <summary>
    /// Event triggered when current annotation index changes.
    /// </summary>
    protected abstract void CurrentIndexChanged();

    /// <summary>
    /// List of parsed annotations.
    /// </summary>
    public List<ExerciseAnnotation> Annotations { get; private set; }

    /// <summary>
    /// Current annotation index. Null, when it's empty.
    /// Use to retrieve annotation to process when current index changes.
    /// </summary>
    public int? CurrentIndex { get; private set; }

    /// <summary>
    /// Current annotation value,
    /// </summary>
    public ExerciseAnnotation? CurrentAnnotation
    {
        get
        {
            return (CurrentIndex != null) ? (ExerciseAnnotation?)Annotations[CurrentIndex.Value] : null;
        }
    }

    /// <summary>
    /// Playback track current position.
    /// </summary>
    public TimeSpan PlaybackPosition { get; private set; }

    /// <summary>
    /// Parse annotations from given container. 
    /// </summary>
    /// <param name="annotations"> Container with song annotations. </param>
    public virtual void ParseAnnotations(List<ExerciseAnnotation> annotations)
    {
        // Reset runs before the list is replaced, so subscribers get the cleared state while
        // CurrentIndex is null.
        Reset();

        Annotations.Clear();

        if (annotations == null)
        {
            return;
        }

        foreach (var item in annotations)
        {
            // Only annotations starting with one of this processor's prefixes are kept, in input
            // order.
            if (_prefixes.Any(item.Annotation.StartsWith))
            {
                Annotations.Add(item);
            }
        }
    }

    /// <summary>
    /// Reset.
    /// </summary>
    public virtual void Reset()
    {
        // No notification when already empty, so repeated resets stay silent.
        if (CurrentIndex == null)
        {
            return;
        }

        CurrentIndex = null;
        CurrentIndexChanged();
    }

    /// <summary>
    /// Load resources.
    /// </summary>
    public virtual IObservable<Unit> LoadResources(IProgress<float> progress)
    {
        return Observable.ReturnUnit();
    }

    /// <summary>
    /// Update annotation processing.
    /// </summary>
    /// <param name="playbackPosition"> Current song playback position. </param>
    public virtual void Update(TimeSpan playbackPosition)
    {
        // Assumptions:
        // - handle backwards replay situation (previous are accessible)
        // - do not invoke [CurrentIndexChanged] unless [CurrentIndex] has changed

        if (playbackPosition < TimeSpan.Zero)
        {
            playbackPosition = TimeSpan.Zero;
        }

        var oldCurrentIndex = CurrentIndex;

        // Going backwards drops the index so the search restarts at index 0. Example: annotations
        // at 1 s, 5 s and 9 s; at 6 s the index is 1, and a seek to 3 s gives index 0.
        if (PlaybackPosition > playbackPosition)
        {// handle backwards replay situations
            CurrentIndex = null;
        }
        PlaybackPosition = playbackPosition;

        // Going forwards only later annotations are searched; if none is due, the current index
        // stays.
        var minIndex = (CurrentIndex != null) ? (CurrentIndex.Value + 1) : (0);
        if (Annotations.Count <= minIndex)
        {// nothing to check
            return;
        }

        _previousPlaybackPosition = playbackPosition;
        // Searches indices minIndex to Count-1 from the end and takes the last one that is due,
        // which relies on ascending time order. CurrentIndexChanged fires once, for the latest of
        // several annotations passed in one step.
        var foundIndex = Annotations.FindLastIndex(Annotations.Count - 1, Annotations.Count - minIndex, _isCurrentIndex);
        if (foundIndex >= 0)
        {
            CurrentIndex = foundIndex;
        }

        if (CurrentIndex != oldCurrentIndex)
        {
            CurrentIndexChanged();
        }
    }

    /// <summary>
    /// Returns annotation time parameter represented as TimeSpan structure.
    /// </summary>
    /// <param name="annotation"> Song annotation. </param>
    /// <param name="prefix"> Prefix of expected string in the annotation. </param>
    protected static TimeSpan GetPlaybackTimeFromAnnotation(ExerciseAnnotation annotation, string prefix)
    {
        // The whole text after the prefix must parse as a float in invariant culture, e.g. "/jump
        // 2.5" gives 2.5 s; any other remainder gives zero.
        var timeString = annotation.Annotation.Substring(prefix.Length).Trim();

        float timeFloat;
        var res = float.TryParse(timeString, NumberStyles.Float, CultureInfo.InvariantCulture, out timeFloat) ? TimeSpan.FromSeconds(timeFloat) : TimeSpan.Zero;

        return res;
    }
}
