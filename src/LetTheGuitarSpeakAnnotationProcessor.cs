using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

/// <summary>
/// Guitar passages the song lets the player hear: "/letguitarspeak ADDRESS" plays the audio clip at
/// ADDRESS from its time on. The next such annotation, going back before it or a reset stops it.
/// The clips are the annotations' resources: loaded (and cached by address) before the song
/// starts, the progress running 0..1 over all of them.
/// </summary>
public class LetTheGuitarSpeakAnnotationProcessor : AnnotationProcessingBase
{
    private const string LetGuitarSpeakPrefix = "/letguitarspeak ";

    private NativeAudioClip playingClip;

    public LetTheGuitarSpeakAnnotationProcessor()
    {
        _prefixes = new[] { LetGuitarSpeakPrefix };
    }

    protected override void CurrentIndexChanged()
    {
        StopPlayingClip();

        if (CurrentAnnotation == null)
        {
            return;
        }

        // A clip that has not finished loading is not played.
        playingClip = NativeAudioClipManager.GetIfLoaded(GetClipAddress(CurrentAnnotation.Value));
        if (playingClip != null)
        {
            playingClip.Play(fromStart: true);
        }
    }

    public override void Reset()
    {
        base.Reset();
        StopPlayingClip();
    }

    public override IObservable<Unit> LoadResources(IProgress<float> progress)
    {
        var addresses = Annotations.Select(GetClipAddress).Where(address => address.Length > 0).Distinct().ToList();
        if (addresses.Count == 0)
        {
            progress.Report(1f);
            return Observable.ReturnUnit();
        }

        // Each clip's progress counts for an equal share of the whole.
        var clipProgress = new float[addresses.Count];
        var loads = new List<IObservable<Unit>>();
        for (var i = 0; i < addresses.Count; i++)
        {
            var index = i;
            var onClipProgress = new Progress<float>(value =>
            {
                clipProgress[index] = value;
                progress.Report(clipProgress.Sum() / clipProgress.Length);
            });
            loads.Add(NativeAudioClipManager.Load(addresses[i], onClipProgress).AsUnitObservable());
        }

        return Observable.WhenAll(loads).Do(_ => progress.Report(1f)).AsUnitObservable();
    }

    private void StopPlayingClip()
    {
        if (playingClip != null)
        {
            playingClip.Stop();
            playingClip = null;
        }
    }

    private static string GetClipAddress(ExerciseAnnotation annotation)
    {
        return annotation.Annotation.Substring(LetGuitarSpeakPrefix.Length).Trim();
    }
}
