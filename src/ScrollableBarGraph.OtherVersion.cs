/*
 * Makes a bar graph scrollable: its bars are scroll units of a FrugalScrollRect that fills each
 * unit on demand, by index, from the stored data. Annotations are cleared when scrolling starts. A
 * request made during scrolling is queued, and the latest one is shown when scrolling stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using UnityEngine.UI;

/// <summary>
/// Concrete graph using the default bar and scale mark types.
/// </summary>
public class ScrollableBarGraph : BarGraph<BarGraphBar, BarGraphScaleMark> {}

[RequireComponent(typeof(FrugalScrollRect))]
public abstract class ScrollableBarGraph<T, U> : BarGraph<T, U>, IScrollUnitPopulator
    where T: BarGraphBar
    where U: BarGraphScaleMark
{
    protected FrugalScrollRect frugalScrollRect;
    protected float startNormalizedPosition;
    protected bool shouldScrollingPositionStay;
    private bool shouldAnimate;
    /// <summary>
    /// Holds at most one annotation request made while scrolling; a newer request replaces it.
    /// </summary>
    private Annotation? queuedAnnotation;
    
    private struct Annotation
    {
        public Annotation(string text, RectTransform anchorTransform, float? fadeOutAfterSeconds) : this()
        {
            Text = text;
            AnchorTransform = anchorTransform;
            FadeOutAfterSeconds = fadeOutAfterSeconds;
        }
        
        public string Text { get; private set; }
        public RectTransform AnchorTransform { get; private set; }
        public float? FadeOutAfterSeconds { get; private set; }
    }

    /// <summary>
    /// Only changes the stored data; a plot must have set data first, and indexes of the existing
    /// items shift by the number added.
    /// </summary>
    public void PrependData(BarGraphItem[] barItems)
    {
        var combined = barItems.ToList();
        combined.AddRange(data);
        data = combined.ToArray();
    }

    public void AppendData(BarGraphItem[] barItems)
    {
        var combined = data.ToList();
        combined.AddRange(barItems);
        data = combined.ToArray();
    }

    void IScrollUnitPopulator.PopulateUnit(ScrollUnit unit, int unitIndex)
    {
        // shouldAnimate is true only while Populate runs, so units filled later, as scrolling
        // reveals them, appear without animation.
        PopulateBar(unit as T, data[unitIndex], shouldAnimate);
    }

    protected override void Initialize(bool shouldDisplayScale)
    {
        base.Initialize(shouldDisplayScale);
        
        frugalScrollRect = GetComponent<FrugalScrollRect>();
        // Bars scroll across their own axis: vertical bars scroll horizontally and horizontal bars
        // scroll vertically.
        frugalScrollRect.Initialize(this,
            startNormalizedPosition,
            populator: barPrototype,
            scrollingAxis: barPrototype.Layout == RectTransform.Axis.Vertical
                ? RectTransform.Axis.Horizontal
                : RectTransform.Axis.Vertical);

        // DistinctUntilChanged reacts only to actual start and stop changes, and AddTo ends the
        // subscription with this component.
        frugalScrollRect.IsScrolling.DistinctUntilChanged().Subscribe(isScrolling =>
        {
            if (isScrolling == true)
            {
                ClearAnnotation();
            }
            else
            {
                TryAnnotatingQueuedData();
            }
        }).AddTo(this);
    }

    protected override void Populate(bool animate, bool shouldDisplayScale, string headline)
    {
        // The base runs first, so a scale has already set maxValue before any unit is sized.
        base.Populate(animate, shouldDisplayScale, headline);
        
        shouldAnimate = animate;
        frugalScrollRect.Populate(data.Length, shouldScrollingPositionStay);
        shouldAnimate = false;
    }
    
    protected override void OnAnnotate(string text, RectTransform anchorTransform, float? fadeOutAfterSeconds = null)
    {
        if (frugalScrollRect.IsScrolling.Value == true)
        {
            queuedAnnotation = new Annotation(text, anchorTransform, fadeOutAfterSeconds);
        }
        else
        {
            base.OnAnnotate(text, anchorTransform, fadeOutAfterSeconds);
        }
    }

    protected override void OnDeannotate()
    {
        base.OnDeannotate();
        
        // A clear also drops a queued request, so it cannot reappear when scrolling stops.
        queuedAnnotation = null;
    }
    
    private void TryAnnotatingQueuedData()
    {
        if (queuedAnnotation != null)
        {
            // Calls the base directly because scrolling has just stopped, so the request is not
            // queued again.
            base.OnAnnotate(queuedAnnotation.Value.Text,
                queuedAnnotation.Value.AnchorTransform,
                queuedAnnotation.Value.FadeOutAfterSeconds);
        }

        queuedAnnotation = null;
    }
}
