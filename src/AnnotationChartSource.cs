/*
 * Turns "/adaptive" chart annotations into adaptive playback messages. Each time the base class
 * reports a new current annotation, CurrentIndexChanged takes the text after the first space and
 * maps "phrase" or "tempo" to a playback type. It then pushes a message with that type and the
 * annotation's time to the observer given to the constructor.
 */
using System;
using UniRx;
using UnityEngine;

public class AnnotationChartSource : AnnotationProcessingBase
{
    private const string AnnotationIdentifier = "/adaptive";
    private const string TempoAnnotationIdentifier = "tempo";
    private const string PhraseAnnotationIdentifier = "phrase";

    private readonly IObserver<GPT_Events.AdaptiveModeMessage> adaptiveFeatureObserver;

    public AnnotationChartSource(IObserver<GPT_Events.AdaptiveModeMessage> adaptiveFeatureObserver)
    {
        _prefixes = new []{ AnnotationIdentifier };
        this.adaptiveFeatureObserver = adaptiveFeatureObserver;
    }
    
    protected override void CurrentIndexChanged()
    {
        string annotation = null;
        if (CurrentAnnotation != null)
        {
            annotation = CurrentAnnotation.Value.Annotation;
        }

        // A bare "/adaptive" is ignored. An annotation with extra text but no space is ignored
        // too.
        if (annotation == null || !annotation.StartsWith(AnnotationIdentifier) ||
            annotation.Length <= AnnotationIdentifier.Length)
        {
            return;
        }
        
        int spaceIndex = annotation.IndexOf(' ');
        if (spaceIndex < 0)
        {
            return;
        }
        // Everything after the first space is trimmed and lowercased, so "/adaptive Tempo " gives
        // "tempo". "/adaptive phrase x" gives "phrase x", which matches neither word.
        string activeType = annotation.Substring(spaceIndex).Trim().ToLower();
        AdaptiveMode.AdaptivePlaybackType type = AdaptiveMode.AdaptivePlaybackType.None;
        if (activeType == PhraseAnnotationIdentifier)
        {
            type = AdaptiveMode.AdaptivePlaybackType.Phrase;
        }
        else if (activeType == TempoAnnotationIdentifier)
        {
            type = AdaptiveMode.AdaptivePlaybackType.Tempo;
        }

        // A word that matches neither constant is still sent, with type None.
        adaptiveFeatureObserver.OnNext(new GPT_Events.AdaptiveModeMessage(type, CurrentAnnotation.Value.Time));
    }
}
