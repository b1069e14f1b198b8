/*
 * Shows a pitch drawing overlay over the interactive video for the event's active range.
 * ExecuteEvent instantiates the drawer from the page's prefab and fades it in. Update then moves a
 * progress marker across the drawing window, counts down the last three seconds before it starts,
 * and brightens the background while inside it. ClearEvent fades the drawer out, hands its
 * calibrated MIDI min/max back to the page, and destroys it. If the drawer was never created,
 * Update and ClearEvent do nothing.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PitchDrawingCommand : InteractiveVideoMenuPage.ICommand
{
    private const float actionDuration = 0.5f;
    private const float deactiveAlpha = 0.25f;
    /// <summary>
    /// Evaluates to 0.75, the background alpha while the clock is inside the drawing window.
    /// </summary>
    private const float activeAlpha = 1-deactiveAlpha;
    private const double showPitchIndicatorSeconds = 3d;

    public TimeRange DrawingTimeRange { get; set; }
    public TimeRange ActiveTimeRange { get; set; }
    public TimeSpan LoopStart { get; set; }
    public TimeSpan LoopDuration { get; set; }
    public bool HasLoop { get; set; }
    
    private InteractiveVideoPitchDrawer pitchDrawer;
    
    public void ExecuteEvent(InteractiveVideoMenuPage page)
    {
        if (page.Content == null || page.PitchDrawerPrefab == null)
            return;

        RectTransform contentHolder = page.Content.transform as RectTransform;
        pitchDrawer = InstantiateExtensions.InstantiateUGUI(contentHolder, page.PitchDrawerPrefab, false);
        
        if (pitchDrawer != null)
        {
            pitchDrawer.Initialize(page.ProfileInfo);

            pitchDrawer.MainCanvasGroup.alpha = 0;
            pitchDrawer.MainCanvasGroup.DOFade(1f, actionDuration);
        }
    }

    public void ClearEvent(InteractiveVideoMenuPage page)
    {
        if (pitchDrawer != null)
        {
            // Alpha is forced to 1 before fading, so the fade-out starts from fully visible. The
            // page update and Destroy run only after the tween completes.
            pitchDrawer.MainCanvasGroup.alpha = 1;

            pitchDrawer.MainCanvasGroup.DOFade(0f, actionDuration).OnComplete(() =>
            {
                page.UpdateMaxMinRange(pitchDrawer.CalibratorMinMidiValue, pitchDrawer.CalibratorMaxMidiValue);
                UnityEngine.Object.Destroy(pitchDrawer.gameObject);
            });
        }
    }

    public void Update(TimeSpan videoTime, InteractiveVideoMenuPage page)
    {
        if (pitchDrawer == null) return;

        DrawingProgress(videoTime);
        DrawingTimer(videoTime);

        HightlightArea(videoTime);
    }

    public void CancelEvent(InteractiveVideoMenuPage page)
    {
    }
    
    /// <summary>
    /// Last alpha applied to the background. It starts at the inactive value, so the first frame
    /// outside the window starts no tween.
    /// </summary>
    float currentAlpha= deactiveAlpha;
    
    private void HightlightArea(TimeSpan videoTime)
    {
        if (pitchDrawer.BackgroundImage == null)
            return;

        bool isInRange = DrawingTimeRange.Start < videoTime && videoTime < DrawingTimeRange.End;
        
        // Skips when the target alpha is already applied. Without this check, DOKill would restart
        // the colour tween on every frame.
        if (!isInRange && currentAlpha == deactiveAlpha || isInRange && currentAlpha == activeAlpha)
            return;

        Color cachedColor= pitchDrawer.BackgroundImage.color;
        cachedColor.a = isInRange ? activeAlpha : deactiveAlpha;
        currentAlpha = cachedColor.a;

        pitchDrawer.BackgroundImage.DOKill();
        pitchDrawer.BackgroundImage.DOColor(cachedColor, actionDuration);
    }

    private void DrawingProgress(TimeSpan videoTime)
    {
        if (pitchDrawer.TimeIndicatorRectTransform == null)
            return;

        // Progress is unclamped. With a window starting at 10s lasting 4s, 12s gives 0.5, while
        // times before or after the window give values below 0 or above 1.
        double normalizedProgress = (videoTime.TotalSeconds - DrawingTimeRange.Start.TotalSeconds) / DrawingTimeRange.Duration.TotalSeconds;

        // A marker already to the right of the new position means the video moved backwards, for
        // example after a seek, and the drawer is told so before the marker moves.
        if (pitchDrawer.TimeIndicatorRectTransform.anchorMax.x > normalizedProgress)
        {
            pitchDrawer.VideoRewinded((float)normalizedProgress);
        }

        pitchDrawer.TimeIndicatorRectTransform.anchorMin = new Vector2((float)normalizedProgress, 0f);
        pitchDrawer.TimeIndicatorRectTransform.anchorMax = new Vector2((float)normalizedProgress, 1f);
    }

    private void DrawingTimer(TimeSpan videoTime)
    {
        if (pitchDrawer.MicrophoneIndicator == null || pitchDrawer.MicrophoneTimerLabel == null || pitchDrawer.MicrophoneIconImage == null)
            return;

        TimeSpan remainingTime = DrawingTimeRange.Start - videoTime;
        // The countdown shows only while the start is ahead by more than 0 and at most 3 seconds.
        bool isInRange = remainingTime.TotalSeconds > 0 && remainingTime.TotalSeconds <= showPitchIndicatorSeconds;

        pitchDrawer.MicrophoneIndicator.SetActive(isInRange);

        if (isInRange)
        {
            // With 1.25s remaining, the label reads "1:250" and the icon scale is 1.25. Each
            // second the icon therefore shrinks from almost 2 toward 1.
            pitchDrawer.MicrophoneTimerLabel.text = string.Format("{0}:{1}", remainingTime.Seconds, remainingTime.Milliseconds);

            float newScale = 1 + (remainingTime.Milliseconds / 1000f);

            pitchDrawer.MicrophoneIconImage.rectTransform.localScale = new Vector3(newScale, newScale, 1f);
        }
    }
}
