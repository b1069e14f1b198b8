using System;
using UniRx;
using UnityEngine;

/// <summary>
/// Turns "/adaptive &lt;type&gt;" annotations into adaptive feature events at the annotation's
/// time.
/// </summary>
public class AnnotationChartSource : ChartSourceBase
{
    private const string AnnotationIdentifier = "/adaptive";
    private const string TempoAnnotationIdentifier = "tempo";
    private const string PhraseAnnotationIdentifier = "phrase";

    private readonly IObserver<Loops3dFbExternalSyncManager.AdaptiveFeature> adaptiveFeatureObserver;

    public AnnotationChartSource(IObserver<Loops3dFbExternalSyncManager.AdaptiveFeature> adaptiveFeatureObserver)
    :base(new []{ AnnotationIdentifier })
    {
        this.adaptiveFeatureObserver = adaptiveFeatureObserver;
    }
    
    protected override void CurrentIndexChanged()
    {
        string annotation = null;
        if (CurrentAnnotation != null)
        {
            annotation = CurrentAnnotation.Value.Annotation;
        }

        // A bare "/adaptive" is ignored. An annotation with extra text but no space makes IndexOf
        // return -1, and Substring then throws.
        if (annotation == null || !annotation.StartsWith(AnnotationIdentifier) ||
            annotation.Length <= AnnotationIdentifier.Length)
        {
            return;
        }
        
        // The prefix is not checked for a word boundary, so "/adaptiveX tempo" also matches.
        string activeType = annotation.Substring(annotation.IndexOf(' ')).Trim().ToLower();
        AdaptiveTempoSync.AdaptiveFeatureType type = AdaptiveTempoSync.AdaptiveFeatureType.None;
        if (activeType == PhraseAnnotationIdentifier)
        {
            type = AdaptiveTempoSync.AdaptiveFeatureType.Phrase;
        }
        else if (activeType == TempoAnnotationIdentifier)
        {
            type = AdaptiveTempoSync.AdaptiveFeatureType.Tempo;
        }

        // Unrecognised types are still sent, as None.
        adaptiveFeatureObserver.OnNext(new Loops3dFbExternalSyncManager.AdaptiveFeature(type, CurrentAnnotation.Value.Time));
    }
}
