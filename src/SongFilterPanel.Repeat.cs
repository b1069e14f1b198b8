/*
 * A panel that slides down into view to show the song level filter and resizes the song list's
 * content as it moves. AnimatorBase drives Animate with a progress value, and the panel follows a
 * Hermite curve from one panel height above its rest position down to that rest position. Slider
 * changes go straight to the list view's level filter, and noticeable scrolling of the list hides
 * the panel.
 */
using System;
using Drasaren.DSPUtilities;
using UnityEngine;

public class SongFilterPanel : AnimatorBase
{
	public RectTransform Content;

	public MinMaxSlider SongLevelFilter;

	public FilteredSongListView FilteredSongListView;

	private RectTransform rectTransform;

	private Vector2 inPosition;

	private Vector2 outPosition;

	private float contentStartY;

	private Vector2 outTangent = new Vector2(0f, -90f);

	protected override float FadeOutDuration
	{
		get
		{
			return FadeInDuration;
		}
	}

	protected override void Awake()
	{
		rectTransform = base.transform as RectTransform;
		inPosition = rectTransform.anchoredPosition;
		// The hidden position sits one panel height above the shown one.
		outPosition = new Vector2(inPosition.x, inPosition.y + rectTransform.sizeDelta.y);
		contentStartY = Content.sizeDelta.y;
		// Positions and the content's starting height are read before base.Awake runs, so they are
		// in place for any Animate call from then on.
		base.Awake();
		SongLevelFilter.ValuesChanged += SongLevelFilter_ValuesChanged;
		// Called once so the slider's starting range is applied to the list view right away.
		SongLevelFilter_ValuesChanged(this, EventArgs.Empty);
	}

	private void SongLevelFilter_ValuesChanged(object sender, EventArgs e)
	{
		FilteredSongListView.SetLevelFilter((int)SongLevelFilter.LowerValue, (int)SongLevelFilter.UpperValue);
	}

	protected override void Animate(float t)
	{
		// At t=0 the panel is at outPosition leaving with tangent (0,-90); at t=1 it rests at
		// inPosition with zero tangent, so it eases into place.
		rectTransform.anchoredPosition = Interpolation.Hermite(outPosition, outTangent, inPosition, Vector2.zero, t);
		// Content height is its start height plus the panel's current y, so a panel y going from
		// 200 to 0 shrinks the content by 200.
		Content.sizeDelta = new Vector2(Content.sizeDelta.x, contentStartY + rectTransform.anchoredPosition.y);
	}

	public void Toggle()
	{
		switch (State)
		{
		case AnimatorState.Appearing:
		case AnimatorState.In:
			Hide();
			break;
		default:
			Show();
			// Stopping the scroll keeps Update from hiding the panel again at once because of
			// leftover scroll speed.
			FilteredSongListView.ScrollRect.StopMovement();
			break;
		}
	}

	protected override void Update()
	{
		base.Update();
		// A squared speed above 1 means a scroll speed above 1 unit per second.
		if (FilteredSongListView.ScrollRect.velocity.sqrMagnitude > 1f)
		{
			Hide();
		}
	}
}
