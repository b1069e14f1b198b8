using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

public class ScrollableBarGraph : BarGraph
{
}

/// <summary>
/// Scrollable bar graph. This is an implementation of a bar graph widget that takes
/// advantage of the <see cref="FrugalScrollRect"/> to only display as many
/// bars as you can fit within the viewport.
/// </summary>
[RequireComponent(typeof(FrugalScrollRect))]
public abstract class ScrollableBarGraph<T, U> : BarGraph<T, U>, IFrugalScrollUnitPopulator
	where T : BarGraphBar where U : BarGraphScaleMark
{
	private struct Annotation
	{
		public Annotation(string text, RectTransform anchorTransform, float? fadeOutAfterSeconds)
		{
			Text = text;
			AnchorTransform = anchorTransform;
			FadeOutAfterSeconds = fadeOutAfterSeconds;
		}

		public string Text { get; private set; }
		public RectTransform AnchorTransform { get; private set; }
		public float? FadeOutAfterSeconds { get; private set; }
	}

	protected FrugalScrollRect frugalScrollRect;

	protected float startNormalizedPosition;

	protected bool shouldScrollingPositionStay;

	private bool shouldAnimate;
	private Annotation? queuedAnnotation;

	/// <summary>
	/// Prepends data.
	/// </summary>
	/// <param name="data">Data.</param>
	public void PrependData(BarGraphData[] data)
	{
		// Call this only after Plot, since this.data is null until then. maxValue and the
		// displayed bars are left as they are.
		var combinedData = data.ToList();
		combinedData.AddRange(this.data);
		this.data = combinedData.ToArray();
	}

	/// <summary>
	/// Appends data.
	/// </summary>
	/// <param name="data">Data.</param>
	public void AppendData(BarGraphData[] data)
	{
		// Call this only after Plot, since this.data is null until then. maxValue and the
		// displayed bars are left as they are.
		var combinedData = this.data.ToList();
		combinedData.AddRange(data);
		this.data = combinedData.ToArray();
	}

	#region IFrugalScrollUnitPopulator implementation

	void IFrugalScrollUnitPopulator.PopulateUnit(IFrugalScrollUnit barInstance, int offsetCorrectedIndex)
	{
		PopulateBar(barInstance as T, data[offsetCorrectedIndex], shouldAnimate);
	}

	#endregion

	protected override void Initialize(bool shouldDisplayScale)
	{
		base.Initialize(shouldDisplayScale);
		frugalScrollRect = GetComponent<FrugalScrollRect>();
		// The scroll axis is perpendicular to the bar length, so vertical bars scroll
		// horizontally.
		frugalScrollRect.Initialize(this, startNormalizedPosition, false, null, 
		                                   barPrototype.Layout == RectTransform.Axis.Vertical ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, 
		                                   barPrototype);
		// The note is hidden while scrolling because its anchor bar moves. A note requested during
		// scrolling is shown once scrolling stops.
		frugalScrollRect.IsScrolling.DistinctUntilChanged()
			.Subscribe(moving =>
		{
			if (moving)
			{
				ClearAnnotation();
			}
			else
			{
				// If there's an annotation queued, show it.
				TryAnnotatingQueuedData();
			}
		}).AddTo(this);
	}

	protected override void Populate(bool shouldAnimate, bool shouldDisplayScale, string headline)
	{
		base.Populate(shouldAnimate, shouldDisplayScale, headline);
		this.shouldAnimate = shouldAnimate;
		frugalScrollRect.Populate(data.Length, shouldScrollingPositionStay);

		// Setting this to false just in case the scroll rect would populate
		// bars automatically.
		this.shouldAnimate = false;
	}

	protected override void OnAnnotate(string text, RectTransform anchorTransform, float? fadeOutAfterSeconds = null)
	{
		if (frugalScrollRect.IsScrolling.Value)
		{
			// Only the latest request is kept. It is shown when scrolling stops.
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
		// Dropping the queued note means that a pointer exit during scrolling cancels it.
		queuedAnnotation = null;
	}

	private void TryAnnotatingQueuedData()
	{
		if (queuedAnnotation != null)
		{
			base.OnAnnotate(queuedAnnotation.Value.Text, queuedAnnotation.Value.AnchorTransform, queuedAnnotation.Value.FadeOutAfterSeconds);
		}

		queuedAnnotation = null;
	}
}
