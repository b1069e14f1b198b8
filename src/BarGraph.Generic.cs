using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// A graph where each datum is represented as a bar of certain length.
/// There's options to display labels, scale and a heading.
/// </summary>
/// <typeparam name="T">The type of bar that this graph is comprised of.</typeparam>
/// <typeparam name="U">The type of scale mark that this graph will display.</typeparam>
public abstract class BarGraph<T, U> : MonoBehaviour
	where T : BarGraphBar
	where U : BarGraphScaleMark
{
	/// <summary>
	/// A null fadeOutAfterSeconds keeps the note visible until it is deannotated.
	/// </summary>
	public delegate void BarGraphAnnotationCallback(string text, RectTransform anchorTransform, float? fadeOutAfterSeconds = null);

	protected static readonly YLog Log = new YLog("BarGraphView", YLog.Level.Info);

	/// <summary>
	/// The last plotted data that was passed to <see cref="Plot(BarGraphData[], bool, float?, bool, string, bool)"/> or
	/// <see cref="Plot(float[], string[], UnityEngine.Color[], bool, float?, bool, string)"/>
	/// </summary>
	protected BarGraphData[] data;

	[Header("Component Prototypes")]
	[SerializeField]
	protected T barPrototype;
	[SerializeField]
	private U scaleMarkPrototype;

	[Header("Extras")]
	[SerializeField]
	protected Text heading;
	[SerializeField]
	private GraphAnnotation annotation;

	private Pool<U> scaleMarkPool;
	private List<U> scaleMarkList;

	private float maxValue = 1f;

	/// <summary>
	/// This stays null until Initialize runs and doubles as the initialized flag.
	/// </summary>
	private float? maxBarLength;
	private IDisposable plottingHandle;

	/// <summary>
	/// A helper for calling <see cref="Plot(float[], string[], Color[], bool, float?, bool, string)"/> with max value = 1f.
	/// </summary>
	/// <param name="values">The values to plot. Should be normalized (0..1)</param>
	/// <param name="labels">The labels for each bar.</param>
	/// <param name="colors">The colors to apply to the bars. If the array runs out, the bars won't be colored.</param>
	/// <param name="animate">Should the bars scale in?</param>
	/// <param name="headline">The headline.</param>
	public void Plot01(float[] values, string[] labels, Color[] colors = null, bool animate = true, string headline = null)
	{
		Plot(values, labels, colors, animate, 1f, false, headline);
	}

	/// <summary>
	/// A helper for calling <see cref="Plot(BarGraphData[], bool, float?, bool, string, bool)"/> with max value = 1f.
	/// </summary>
	/// <param name="data">The data to plot.</param>
	/// <param name="animate">Should the bars scale in?</param>
	/// <param name="headline">The headline.</param>
	/// <param name="delayInitAndPopulateUntilNextFrame">See <see cref="Plot(BarGraphData[], bool, float?, bool, string, bool)"/> for details</param>
	public void Plot01(BarGraphData[] data, bool animate = true, string headline = null, bool delayInitAndPopulateUntilNextFrame = false)
	{
		Plot(data, animate, 1f, false, headline, delayInitAndPopulateUntilNextFrame);
	}

	/// <summary>
	/// Plots the data with the specific labels and colors.
	/// </summary>
	/// <param name="values">The values to plot.</param>
	/// <param name="labels">The labels for each bar.</param>
	/// <param name="colors">The colors to apply to the bars. If the array runs out, the bars won't be colored.</param>
	/// <param name="animate">Should the bars scale in?</param>
	/// <param name="maxValue">The maximum bar value. If not defined the maximum value from the plotted bars will be used.</param>
	/// <param name="shouldDisplayScale">Should the scale be displayed?</param>
	/// <param name="headline">The headline.</param>
	public void Plot(float[] values, string[] labels, Color[] colors = null, bool animate = true,
	                 float? maxValue = null, bool shouldDisplayScale = false, string headline = null)
	{
		// When labels or colors are shorter than values, the remaining bars get a null label and a
		// null colour. A null colour leaves the bar's current colour unchanged.
		var plottedData = values.Select((v, i) =>
										new BarGraphData(v,
										                      (labels != null) && (i < labels.Length) ? labels[i] : null,
										                      (colors != null) && (i < colors.Length) ? colors[i] : (Color?)null)).ToArray();
		Plot(plottedData, animate, maxValue, shouldDisplayScale, headline);
	}

	/// <summary>
	/// Plots the specified data.
	/// </summary>
	/// <param name="data">The data to plot.</param>
	/// <param name="shouldAnimate">Should the bars scale in?</param>
	/// <param name="maxValue">The maximum bar value. If not defined the maximum value from the plotted bars will be used.</param>
	/// <param name="shouldDisplayScale">Should the scale be displayed.</param>
	/// <param name="headline">The headline.</param>
	/// <param name="delayInitAndPopulateUntilNextFrame">
	/// If true, initialization and population of the graph will be delayed
	/// until the next frame. This can fix some annoying issues with Unity's
	/// UI layout system.
	/// </param>
	public void Plot(BarGraphData[] data, bool shouldAnimate = true, float? maxValue = null,
	                 bool shouldDisplayScale = false, string headline = null, bool delayInitAndPopulateUntilNextFrame = false)
	{
		this.data = data;
		// Empty data with no explicit maximum falls back to 1, because Max would throw on an empty
		// sequence.
		this.maxValue = maxValue ?? (this.data.Length > 0 ? this.data.Max(d => d.Value) : 1f);

		Action populate = () => Populate(shouldAnimate, shouldDisplayScale, headline);
		Action initAndPopulate = () =>
		{
			Initialize(shouldDisplayScale);
			populate();
		};

		// maxBarLength is set only by Initialize, so a non-null value means the graph is already
		// set up and later plots only clear and repopulate. The scale mark pool is created by
		// Initialize, or else by the first plot that asks for the scale.
		if (maxBarLength != null)
		{
			Clear();
			populate();
		}
		else if (delayInitAndPopulateUntilNextFrame)
		{
			// SafeAssign disposes any pending timer. Several delayed plots in one frame therefore
			// run only the last one, while this.data has already been replaced by each call.
			Disposable.SafeAssign(ref plottingHandle, Observable.TimerFrame(1, FrameCountType.EndOfFrame)
				.Subscribe(_ => initAndPopulate()));
		}
		else
		{
			initAndPopulate();
		}
	}

	/// <summary>
	/// Clears the annotation, making it hidden.
	/// </summary>
	public void ClearAnnotation()
	{
		if (annotation != null)
		{
			annotation.Clear();
		}
	}

	/// <summary>
	/// Picks the necessary amount of components from the pool.
	/// </summary>
	/// <typeparam name="W">The type of the component that should be picked.</typeparam>
	/// <param name="pool">The pool to pick components from.</param>
	/// <param name="list">The list where the primed components should be put.</param>
	/// <param name="count">The amount of components that should be picked.</param>
	protected static void PickFromPool<W>(ref Pool<W> pool, ref List<W> list, int count = 1)
		where W : GraphComponent
	{
		if (pool == null || list == null)
		{
			return;
		}

		for (int i = 0; i < count; i++)
		{
			var instance = pool.Get();
			instance.gameObject.SetActive(true);
			// Moving each picked component to the last sibling makes the hierarchy order follow
			// the list order.
			instance.transform.SetAsLastSibling();
			list.Add(instance);
		}
	}

	/// <summary>
	/// Put all necessary components back into the pool.
	/// </summary>
	/// <param name="pool">Pool to return to.</param>
	/// <param name="list">List of components to put back.</param>
	protected static void PutAllBackIntoPool<W>(ref Pool<W> pool, ref List<W> list)
		where W : GraphComponent
	{
		if (pool == null || list == null)
		{
			return;
		}

		// The list is not emptied here. Callers must clear it, or the same components would be
		// returned again next time.
		foreach (var scaleMark in list)
		{
			scaleMark.gameObject.SetActive(false);
			pool.Return(scaleMark);
		}
	}

	/// <summary>
	/// Initialize instance values, instantiates the necessary components and
	/// sets them up for usage.
	/// </summary>
	/// <param name="shouldDisplayScale">Should the scale be displayed.</param>
	protected virtual void Initialize(bool shouldDisplayScale)
	{
		// The prototype's current size in the layout defines the full-scale bar length. Reading it
		// before layout has run would capture the wrong size, which is what the one-frame delay is
		// for.
		maxBarLength = barPrototype.Length;

		if (shouldDisplayScale)
		{
			scaleMarkPool = new Pool<U>(CreateScaleMark, 0, 0);
			scaleMarkList = new List<U>();
		}

		// Clones are instantiated from the hidden prototype and so start inactive. PickFromPool
		// activates them when they are taken.
		barPrototype.gameObject.SetActive(false);

		if (scaleMarkPrototype != null)
		{
			scaleMarkPrototype.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Populates the graph with the specified bars.
	/// </summary>
	/// <param name="shouldAnimate">Should the bars scale in?</param>
	/// <param name="shouldDisplayScale">Should the scale be displayed?</param>
	/// <param name="headline">Graph headline.</param>
	protected virtual void Populate(bool shouldAnimate, bool shouldDisplayScale, string headline)
	{
		if (shouldDisplayScale)
		{
			// The scale must be computed before any bar is populated. Bars are then sized against
			// the rounded top mark (for example 100) rather than the largest datum (for example
			// 87).
			var scale = GetScaleSeries(5);
			maxValue = scale.Max();
			if (scaleMarkPool == null)
			{
				scaleMarkPool = new Pool<U>(CreateScaleMark, 0, 0);
				scaleMarkList = new List<U>();
			}
			PickFromPool(ref scaleMarkPool, ref scaleMarkList, scale.Length);
			PopulateScale(scale);
		}

		if ((heading != null) && (headline != null))
		{
			heading.text = headline;
		}
	}

	/// <summary>
	/// Clears this instance, returning all the bars and scale marks to the pool.
	/// </summary>
	protected virtual void Clear()
	{
		PutAllBackIntoPool(ref scaleMarkPool, ref scaleMarkList);

		if (scaleMarkList != null)
		{
			scaleMarkList.Clear();
		}

		ClearAnnotation();
	}

	/// <summary>
	/// Cleans up bindings.
	/// </summary>
	protected virtual void OnDestroy()
	{
		Disposable.SafeDispose(ref plottingHandle);
	}

	protected virtual void OnAnnotate(string text, RectTransform anchorTransform, float? fadeOutAfterSeconds = null)
	{
		// annotation is not null-checked here. Annotate checks it before this is reached.
		annotation.Annotate(text, anchorTransform.position, fadeOutAfterSeconds);
	}

	protected virtual void OnDeannotate()
	{
		if (annotation != null)
		{
			annotation.Clear();
		}
	}

	/// <summary>
	/// Populates a bar with component and positions it within the layout.
	/// </summary>
	/// <param name="bar">Bar component.</param>
	/// <param name="datum">Datum.</param>
	protected void PopulateBar(T bar, BarGraphData datum, bool animate = true)
	{
		// Worked example: a value of 30 with maxValue 60 and maxBarLength 200 gives a length of
		// 100. A maxValue of zero or below gives every bar length 0.
		bar.SetLength(maxValue > 0 ? datum.Value / maxValue * maxBarLength.Value : 0f, animate);
		bar.CustomizeFromData(datum);

		if (annotation != null)
		{
			// Callbacks are reassigned on every populate because pooled bars are reused for
			// different data.
			bar.OnAnnotate = Annotate;
			bar.OnDeannotate = Deannotate;
		}
	}

	/// <summary>
	/// Instantiates and returns a new bar.
	/// </summary>
	/// <returns>A new bar.</returns>
	protected T CreateBar()
	{
		// The new bar is parented next to the prototype so that it shares the same layout group.
		var bar = InstantiateExtensions.InstantiateUGUI((RectTransform)barPrototype.transform.parent, barPrototype, false);
		bar.Initialize(maxBarLength.Value);
		return bar;
	}

	/// <summary>
	/// Instantiates a scale mark component.
	/// </summary>
	/// <returns>A scale mark.</returns>
	protected U CreateScaleMark()
	{
		return InstantiateExtensions.InstantiateUGUI((RectTransform)scaleMarkPrototype.transform.parent, scaleMarkPrototype, false);
	}

	private void PopulateScale(IList<float> scale)
	{
		// scaleMarkList.Count matches scale.Length only because Clear empties the list before the
		// next pick.
		for (int i = 0; i < scaleMarkList.Count; i++)
		{
			// Calculate the exact position.
			float position = maxValue > 0 ? (maxBarLength.Value * (scale[i] / maxValue)) : 0f;

			// Reposition the scale mark along either horizontal or vertical axis, depending in whether the bar is vertical
			// or horizontal.
			if (barPrototype.Layout == RectTransform.Axis.Vertical)
			{
				scaleMarkList[i].AnchoredPositionY = position;
			}
			else
			{
				scaleMarkList[i].AnchoredPositionX = position;
			}

			// Update the scale mark label.
			scaleMarkList[i].Label = scale[i].ToString();
		}
	}

	private void Annotate(string text, RectTransform anchorTransform, float? fadeOutAfterSeconds = null)
	{
		if (annotation == null)
		{
			Log.Warning("Attempting to annotate '{0}' when there's no annotation object linked in the inspector.", text);
			return;
		}

		OnAnnotate(text, anchorTransform, fadeOutAfterSeconds);
	}

	private void Deannotate()
	{
		OnDeannotate();
	}

	/// <summary>
	/// Gets the scale series that should be placed on the bar graph.
	/// </summary>
	/// <param name="markCount">The amount of marks that should be placed on it.</param>
	/// <returns>An array of numeric values.</returns>
	private float[] GetScaleSeries(int markCount)
	{
		// We get the rough length of each series part.
		int minimumDelta = (int)maxValue / markCount;

		// We figure out the precision that the value should be rounded at.
		string valueString = minimumDelta.ToString();
		// Worked example with maxValue 87 and 5 marks: minimumDelta is 17, which has two digits,
		// so delta is (1 + 1) * 10 = 20. With maxValue 12, minimumDelta is 2, which has one digit,
		// so delta is (2 / 5 + 1) * 5 = 5. With maxValue below 5, minimumDelta is 0 and delta is
		// 5.
		int delta = valueString.Length <= 1 ? ((minimumDelta / 5 + 1) * 5) : Math.Max((valueString[0] - '0' + 1) * (int)Math.Pow(10, valueString.Length - 1), 5);

		List<float> scaleValues = new List<float>();
		scaleValues.Add(0);
		scaleValues.AddRange(
			Enumerable.Range(1, markCount - 1)
			.Select(i => (float)i * delta)
			.Where(v => v < maxValue));

		// Count includes the 0 mark, so this adds one step past the last kept mark. For 87 the
		// series is 0, 20, 40, 60, 80, 100, and for 12 it is 0, 5, 10, 15. With the 5 marks used
		// here, this top mark always lands above maxValue.
		scaleValues.Add(scaleValues.Count * delta);

		return scaleValues.ToArray();
	}
}
