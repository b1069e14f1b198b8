/*
 * Tracks which annotation in a time-ordered list of exercise annotations is current for a playback
 * position, and tells subclasses when that changes. Reset clears the current index and keeps only
 * annotations whose text starts with one of the subclass's prefixes. Update is then called with
 * each new position. It moves the current index forward, or searches again from the start after a
 * seek backwards. Subclasses must set annotationPrefixes in their constructor, before Reset runs,
 * and respond in CurrentIndexChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public abstract class AnnotationGroup {
    protected string[] annotationPrefixes;

    private TimeSpan searchPosition;

    /// <summary>
    /// Built once in the constructor and reused for every search; it compares against
    /// searchPosition, so Update sets that field just before searching.
    /// </summary>
    private readonly Predicate<ExerciseAnnotation> isAtOrBeforeSearchPosition;

    protected abstract void CurrentIndexChanged();

    protected AnnotationGroup() {
        Annotations = new List<ExerciseAnnotation>();
        isAtOrBeforeSearchPosition = IsAtOrBeforeSearchPosition;
    }

    public List<ExerciseAnnotation> Annotations {
        get;
        private set;
    }

    public int? CurrentIndex {
        get;
        private set;
    }

    public ExerciseAnnotation? CurrentAnnotation {
        get {
            return CurrentIndex.HasValue ? (ExerciseAnnotation?)Annotations[CurrentIndex.Value] : null;
        }
    }

    public TimeSpan PlaybackPosition {
        get;
        private set;
    }

    public void Reset(List<ExerciseAnnotation> annotations) {
        ClearCurrent();
        Annotations.Clear();

        if (annotations == null) {
            return;
        }

        ParseAnnotations(annotations);
    }

    protected virtual void ParseAnnotations(List<ExerciseAnnotation> annotations) {
        foreach (ExerciseAnnotation annotation in annotations) {
            // Input order is kept, and Update's backward search relies on the list being sorted by
            // Time.
            if (annotationPrefixes.Any(annotation.Annotation.StartsWith)) {
                Annotations.Add(annotation);
            }
        }
    }

    public void ClearCurrent() {
        if (!CurrentIndex.HasValue) {
            return;
        }

        CurrentIndex = null;
        CurrentIndexChanged();
    }

    public virtual void Update(TimeSpan position) {
        if (position < TimeSpan.Zero) {
            position = TimeSpan.Zero;
        }

        int? previousIndex = CurrentIndex;

        // A backward seek drops the current index, so the search covers the whole list. For
        // example, at index 3, seeking to before the first annotation finds nothing, leaves the
        // index null and fires a change.
        if (PlaybackPosition > position) {
            CurrentIndex = null;
        }

        PlaybackPosition = position;
        int searchStart = CurrentIndex.HasValue ? CurrentIndex.Value + 1 : 0;

        // When the current annotation is already the last one, nothing later can become current,
        // so no search runs.
        if (Annotations.Count <= searchStart) {
            return;
        }

        searchPosition = position;
        // Searches backwards from the last element, down to searchStart, for the latest annotation
        // at or before the position. With times 1s, 5s and 9s, current index 0 and position 6s, it
        // checks indices 2 and 1 and returns 1.
        int foundIndex = Annotations.FindLastIndex(Annotations.Count - 1, Annotations.Count - searchStart, isAtOrBeforeSearchPosition);

        // If nothing matches, the index keeps its earlier value, which is null after a backward
        // seek.
        if (foundIndex >= 0) {
            CurrentIndex = foundIndex;
        }

        if (CurrentIndex != previousIndex) {
            CurrentIndexChanged();
        }
    }

    private bool IsAtOrBeforeSearchPosition(ExerciseAnnotation annotation) {
        return annotation.Time <= searchPosition;
    }
}
