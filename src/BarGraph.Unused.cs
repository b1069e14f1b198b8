/*
 * Plots an array of items as bars scaled against a maximum value, optionally with evenly spaced
 * scale marks and a heading, while subclasses decide how bars are created and placed. Plot stores
 * the data and the maximum, then runs Initialize on the first call (reading the full bar length
 * from the bar prototype) or Clear on later calls, and then Populate. Scale marks come from a pool
 * and go back into it on every re-plot. Bar annotation callbacks pass through the overridable
 * OnAnnotate and OnDeannotate to the linked GraphAnnotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;

/// <summary>
/// One bar's data: a value with an optional label, tint and annotation; every constructor chains to
/// the four-argument one, and missing parts stay null except the value-only constructor's empty
/// label.
/// </summary>
public class BarGraphItem
{
    public BarGraphItem()
    {
    }
    
    public BarGraphItem(float value): this(value, string.Empty)
    {
    }

    public BarGraphItem(float value, string label): this (value, label, null, null)
    {
    }

    public BarGraphItem(float value, string label, Color? color): this(value, label, color, null)
    {
    }

    public BarGraphItem(float value, string label, string annotation): this(value, label, null, annotation)
    {
    }

    public BarGraphItem(float value, string label, Color? color, string annotation)
    {
        Value = value;
        Label = label;
        Color = color;
        Annotation = annotation;
    }

    public virtual string Annotation { get; protected set; }
    
    public virtual float Value { get; protected set; }
    
    /// <summary>
    /// Presentation related info
    /// </summary>
    public string Label { get; set; }

    public Color? Color { get; set; }

    /// <summary>
    /// The current label is placed at {0} and the extra arguments from {1} on, so a label "Mon"
    /// with format "{0} ({1})" and argument 5 becomes "Mon (5)".
    /// </summary>
    public void AppendToLabel(string format, params object[] additional)
    {
        Label = string.Format(format, new object[] { Label }.Concat(additional).ToArray());
    }
}

public abstract class BarGraph<T, U>: MonoBehaviour
    where T: BarGraphBar
    where U: BarGraphScaleMark
{
    protected static readonly YLog Log = new YLog("BarGraphView");
    protected BarGraphItem[] data;
    [Header("Component Prototypes"), SerializeField]
    protected T barPrototype;
    [SerializeField]
    private U scaleMarkPrototype;
    [SerializeField, Header("Extras")]
    protected Text heading;
    [SerializeField]
    private GraphAnnotation annotation;
    
    private ObjectPoolWithCap<U> scaleMarkPool;
    private List<U> scaleMarkList;
    /// <summary>
    /// Value that maps to a full-length bar; each Plot replaces it, and a shown scale raises it to
    /// the scale's top mark.
    /// </summary>
    private float maxValue = 1f;
    /// <summary>
    /// Full bar length taken from the prototype; it stays null until Initialize runs, so Plot also
    /// uses it to tell whether the graph is set up.
    /// </summary>
    private float? maxBarLength;
    /// <summary>
    /// Holds the subscription for a delayed first initialization so that OnDestroy can dispose it.
    /// </summary>
    private IDisposable plottingHandle;

    public delegate void Annotator(string text, RectTransform anchorTransform, float? fadeOutAfterSeconds = null);
    
    /// <summary>
    /// Fixes the maximum at 1, so values are read as fractions of a full bar.
    /// </summary>
    public void Plot01(float[] values, string[] labels, Color[] colors = null, bool animate = true, string headline = null)
    {
        Plot(values, labels, colors, animate, 1, false, headline);
    }
    
    public void Plot01(BarGraphItem[] barItems, bool animate = true, string headline = null, bool delay = false)
    {
        Plot(barItems, animate, 1, false, headline, delay);
    }

    public void Plot(float[] values, string[] labels, Color[] colors = null,
        bool animate = true, float? maxValue = null, bool shouldDisplayScale = false, string headline = null)
    {
        var barItems = values.Select((value, i) => new BarGraphItem(value,
            labels != null && i < labels.Length ? labels[i] : null,
            colors != null && i < colors.Length ? colors[i] : (Color?) null
        )).ToArray();

        Plot(barItems, animate, maxValue, shouldDisplayScale, headline);
    }
    
    public void Plot(BarGraphItem[] barItems, bool animate = true, float? maxValue = null,
        bool shouldDisplayScale = false, string headline = null, bool delay = false)
    {
        data = barItems;
        // With no explicit maximum, values {3, 8, 5} give 8, and empty data gives 1 so that later
        // divisions stay finite.
        this.maxValue = maxValue ?? (data.Length > 0 ? data.Max(d => d.Value): 1);

        Action populate = () => Populate(animate, shouldDisplayScale, headline);
        Action initAndPopulate = () =>
        {
            Initialize(shouldDisplayScale);
            populate();
        };

        // Once initialized, only the scale marks and annotation are reset before repopulating; the
        // prototype is not read again.
        if (maxBarLength.HasValue)
        {
            Clear();
            populate();
        }
        else
        {
            if (delay)
            {
                // Defers setup to the end of the next frame; data and maxValue are already stored,
                // so the deferred call plots them.
                Disposable.SafeAssign(ref plottingHandle, () => Observable.TimerFrame(1, FrameCountType.EndOfFrame).Subscribe(_ => { initAndPopulate(); }));
            }
            else
            {
                initAndPopulate();
            }
        }
    }

    public void ClearAnnotation()
    {
        if (annotation != null)
            annotation.Clear();
    }

    protected static void PickFromPool<TObj>(ref ObjectPoolWithCap<TObj> pool, 
        ref List<TObj> activeItemsList, int count = 1)
        where TObj: GraphComponent
    {
        // Does nothing while the scale pool has not been created, which is the case when no plot
        // has asked for a scale.
        if (pool == null || activeItemsList == null)
            return;
        
        for (var i = 0; i < count; i++) {
            var item = pool.Get();
            item.gameObject.SetActive(true);
            item.transform.SetAsLastSibling();
            activeItemsList.Add(item);
        }
    }

    protected static void PutAllBackIntoPool<TObj>(
        ref ObjectPoolWithCap<TObj> pool,
        ref List<TObj> activeItemsList)
        where TObj: GraphComponent
    {
        if (pool == null || activeItemsList == null)
            return;
        
        // The list is left filled here; Clear empties it afterwards so the next PickFromPool
        // starts from zero.
        foreach (var item in activeItemsList)
        {
            item.gameObject.SetActive(false);
            pool.Return(item);
        }
    }

    protected virtual void Initialize(bool shouldDisplayScale)
    {
        // Must run before any bar or scale mark is sized, because PopulateBar and PopulateScale
        // read maxBarLength.Value.
        maxBarLength = barPrototype.Length;

        // The scale-mark pool is created here if the first plot asks for a scale, else by the
        // first later plot that does.
        if (shouldDisplayScale)
        {
            scaleMarkPool = new ObjectPoolWithCap<U>(CreateScaleMark);
            scaleMarkList = new List<U>();
        }

        barPrototype.gameObject.SetActive(false);
        if (scaleMarkPrototype != null)
            scaleMarkPrototype.gameObject.SetActive(false);
    }

    protected virtual void Populate(bool animate, bool shouldDisplayScale, string headline)
    {
        if (shouldDisplayScale)
        {
            // Asks for five marks, and the scale's top mark becomes the maximum, so bars are
            // measured against a rounded-up value rather than the largest item.
            var scale = GetScaleSeries(5);
            maxValue = scale.Max();

            if (scaleMarkPool == null)
            {
                scaleMarkPool = new ObjectPoolWithCap<U>(CreateScaleMark);
                scaleMarkList = new List<U>();
            }

            // Clear has emptied the list, so after this call it holds exactly one mark per scale
            // value, which PopulateScale relies on when it indexes both.
            PickFromPool(ref scaleMarkPool, ref scaleMarkList, scale.Length);
            PopulateScale(scale);
        }

        if (heading != null && headline != null)
            heading.text = headline;
    }

    protected virtual void Clear()
    {
        PutAllBackIntoPool(ref scaleMarkPool, ref scaleMarkList); 
        if (scaleMarkList != null)
            scaleMarkList.Clear();

        ClearAnnotation();
    }

    protected virtual void OnDestroy()
    {
        Disposable.SafeDispose(ref plottingHandle);
    }

    protected virtual void OnAnnotate(string text, RectTransform anchorTransform, float? fadeOutAfterSeconds = null)
    {
        annotation.Annotate(text, anchorTransform.position, fadeOutAfterSeconds);
    }

    protected virtual void OnDeannotate()
    {
        if (annotation != null)
            annotation.Clear();
    }

    protected void PopulateBar(T bar, BarGraphItem item, bool animate = true)
    {
        // Length is proportional to the value: 30 out of a maximum of 120 with a 200-unit bar
        // gives 50; a maximum of zero or below gives 0.
        bar.SetLength(maxValue > 0 ? item.Value / maxValue * maxBarLength.Value : 0, animate);
        bar.CustomizeFromData(item);

        if (annotation != null)
        {
            // Callbacks are attached only when an annotation object is linked, so bars of a graph
            // without one never request annotations.
            bar.OnAnnotate = Annotate;
            bar.OnDeannotate = Deannotate;
        }
    }

    protected T CreateBar()
    {
        // Let Zenject inject settings to the instance of this bar
        var added = barPrototype.transform.parent.InstantiateAndPrepare(barPrototype);
        // The new bar is given the full bar length, so Initialize must have run first.
        added.Initialize(maxBarLength.Value);
        
        return added;
    }
    
    protected U CreateScaleMark()
    {
        // Let Zenject inject settings to the instance of this scale mark
        var added = scaleMarkPrototype.transform.parent.InstantiateAndPrepare(scaleMarkPrototype);
        
        return added;
    }
    
    private void PopulateScale(IList<float> values)
    {
        // Each mark is placed along the bar axis at the same proportion a bar of that value would
        // reach, so the top mark sits at the full bar length.
        for (var i = 0; i < scaleMarkList.Count; i++)
        {
            var length = maxValue > 0? maxBarLength.Value * (values[i] / maxValue): 0;
            
            if (barPrototype.Layout == RectTransform.Axis.Vertical)
            {
                scaleMarkList[i].AnchoredPositionY = length;
            }
            else
            {
                scaleMarkList[i].AnchoredPositionX = length;
            }
            
            scaleMarkList[i].Label = values[i].ToString();
        }
    }
    
    private void Annotate(string text, RectTransform anchorTransform, float? fadeOutAfterSeconds = null)
    {
        // Only warns, so a bar asking for an annotation on a graph without one does not throw.
        if (annotation == null)
        {
            Log.Warning("Attempting to annotate '{0}' when there's no annotation object linked in the inspector.", text);
            return;
        }
        
        // Goes through the virtual hook so subclasses can postpone or alter the display.
        OnAnnotate(text, anchorTransform, fadeOutAfterSeconds);
    }

    private void Deannotate()
    {
        OnDeannotate();
    }

    /// <summary>
    /// Builds 0, equal steps below maxValue, and one step above them: for maxValue 100 and five
    /// targets, step 20 has two digits, so delta is (2+1)*10 = 30 and the series is 0, 30, 60, 90,
    /// 120; for maxValue 12, step 2 has one digit, so delta is (2/5+1)*5 = 5 and the series is 0,
    /// 5, 10, 15.
    /// </summary>
    private float[] GetScaleSeries(int targetCount)
    {
        var step = (int) maxValue / targetCount;
        var stepDigits = step.ToString();

        var delta = stepDigits.Length <= 1 ? (step / 5 + 1) * 5: Math.Max((stepDigits[0] - '0' + 1) * (int) Math.Pow(10, stepDigits.Length - 1), 5);

        var rtnList = new List<float>();
        rtnList.Add(0);
        rtnList.AddRange(Enumerable.Range(1, targetCount - 1)
            .Select(i => i * (float) delta)
            .Where(val => val < maxValue));

        // The closing mark is one step past the last mark kept, so it is never below maxValue.
        rtnList.Add(rtnList.Count * delta);
        
        return rtnList.ToArray();
    }
}
