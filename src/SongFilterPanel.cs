/*
 * Slide-down panel holding the song level slider, which pushes level changes to the song list and
 * to the filter highlight in the menu bar. Animate moves the panel between a hidden position above
 * its resting place and that resting place, and resizes Content to follow. Any scrolling of the
 * list hides the panel.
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
    private Vector2 outTangent = new Vector2(0, -90);

    protected override float FadeOutDuration { get { return this.FadeInDuration; } }

    protected override void Awake()
    {
        rectTransform = transform as RectTransform;
        inPosition = rectTransform.anchoredPosition;
        // The hidden position is one panel height above the resting one.
        outPosition = new Vector2(inPosition.x, inPosition.y + rectTransform.sizeDelta.y);
        contentStartY = Content.sizeDelta.y;
        base.Awake();

        SongLevelFilter.ValuesChanged += SongLevelFilter_ValuesChanged;
        // Applies the slider's starting values at once so the list and highlight match it before
        // any change.
        SongLevelFilter_ValuesChanged(this, EventArgs.Empty);
    }

    void SongLevelFilter_ValuesChanged(object sender, EventArgs e)
    {
        this.FilteredSongListView.SetLevelFilter((int)SongLevelFilter.MinValue, (int)SongLevelFilter.MaxValue);

        if (SongsMenuBar.Instance != null)
        {
            SongsMenuBar.Instance.FilterButtonHighlight.Highlight(LevelRange.IsFilterEnabled((int)SongLevelFilter.MinValue, (int)SongLevelFilter.MaxValue));
        }
    }

    protected override void Animate(float t)
    {
        // Hermite curve from the hidden to the resting position, leaving with a downward tangent
        // and arriving with zero velocity.
        rectTransform.anchoredPosition = Interpolation.Hermite(outPosition, outTangent, inPosition, Vector2.zero, t);
        // Content follows the panel's y: with a start height of 500 and the panel at y = -100,
        // Content is 400 high.
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, contentStartY + rectTransform.anchoredPosition.y);
    }

    public void Toggle()
    {
        switch (State)
        {
            case FadeState.Appearing:
            case FadeState.In:
                Hide();
                break;
            default:
                Show();
                // Stops the list's scroll momentum, which would otherwise hide the panel again in
                // Update.
                this.FilteredSongListView.ScrollRect.StopMovement();
                break;
        }
    }

    protected override void Update()
    {
        base.Update();
        // Any scroll speed above 1 unit per second (squared magnitude over 1) hides the panel.
        if (FilteredSongListView.ScrollRect.velocity.sqrMagnitude > 1)
        {
            Hide();
        }
    }
}
