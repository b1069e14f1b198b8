/*
 * Pairs start and end markers from the annotation list into phrases. When the current index lands
 * on a start marker, the end is found by searching forward and the camera is stopped. On an end
 * marker, the start is found by searching backward and the camera is released. Each case sends a
 * Phrase to the observer.
 */
using UniRx;
using System;
using System.Linq;

public class PhraseAnnotationHandler : AnnotationProcessingBase
{
    private const string StartPhrase = "/startphrase";
    private const string EndPhrase = "/endphrase";

    private readonly UniRx.IObserver<WdZWUQB.Phrase> phraseObserver;
    private CameraControl phraseController;

    public PhraseAnnotationHandler(UniRx.IObserver<WdZWUQB.Phrase> phraseObserver, CameraControl phraseController)
        : base(new[] { StartPhrase, EndPhrase })
    {
        this.phraseObserver = phraseObserver;
        this.phraseController = phraseController;
    }

    public TimeSpan? GetLongestPhraseDuration()
    {
        // Returns null both before annotations are parsed and when no complete phrase exists.
        if (Annotations == null)
            return null;

        var longest = TimeSpan.Zero;
        var start = TimeSpan.Zero;

        foreach (var entry in Annotations)
        {
            if (entry.Annotation.StartsWith(StartPhrase))
                start = entry.Time;
            else if (
                start > TimeSpan.Zero &&
                entry.Annotation.StartsWith(EndPhrase)
            )
            {
                var duration = entry.Time - start;
                if (duration > longest)
                    longest = duration;

                start = TimeSpan.Zero;
            }
        }

        if (longest > TimeSpan.Zero)
            return longest;
        else
            return null;
    }

    protected override void CurrentIndexChanged()
    {
        if (!(CurrentAnnotation.HasValue))
            return;
        var annotation = CurrentAnnotation.Value.Annotation;
        var index = (CurrentIndex.HasValue ? CurrentIndex.Value : 0);
        // Falls back to index 0 when no index is set.
        var time = Annotations.ElementAtOrDefault(index).Time;

        if (annotation.StartsWith(StartPhrase))
        {
            var phraseStart = time;
            var phraseEnd = phraseStart;
            var label = string.Empty;

            foreach (var entry in Annotations)
            {
                // Takes the first end marker after the start, and if none exists the phrase has
                // zero length.
                if (entry.Time <= phraseStart)
                    continue;

                if (!entry.Annotation.StartsWith(EndPhrase))
                    continue;

                phraseEnd = entry.Time;
                break;
            }

            if (annotation.Length > StartPhrase.Length)
            {
                var parts = annotation.Split(new[] { ' ' });
                if (parts.Length > 1)
                {
                    // The label keeps the leading space, so "/startphrase intro" gives " intro".
                    label = annotation.Substring(annotation.IndexOf(' '));
                }
            }

            var phrase = new WdZWUQB.Phrase(round: true, a: phraseStart, z: phraseEnd, annotation: label);
            phraseObserver.OnNext(phrase);

            phraseController.SetCameraStopped(true);
            // The offset is three quarters of the phrase length, so a 4s phrase gives 3s.
            phraseController.SetCameraOffset((phraseEnd - phraseStart).ScaleBy(0.75));
        }
        else if (annotation.StartsWith(EndPhrase))
        {
            var phraseEnd = time;
            var phraseStart = phraseEnd;

            foreach (var entry in Annotations)
            {
                // There is no break, so the last start before the end wins.
                if (entry.Time >= phraseEnd)
                    continue;

                if (entry.Annotation.StartsWith(StartPhrase))
                {
                    phraseStart = entry.Time;
                }
            }

            var phrase = new WdZWUQB.Phrase(
                round: false,
                a: phraseStart,
                z: phraseEnd,
                annotation: string.Empty
            );
            phraseObserver.OnNext(phrase);

            phraseController.SetCameraStopped(false);
        }
    }
}
