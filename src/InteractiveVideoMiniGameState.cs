/*
 * Holds the menu states that an interactive video page drives while its video plays: a minigame
 * panel, a row of option buttons, a song action, a song list and a spectrogram. Each state
 * implements IMenuStateInfo. ExecuteEvent slides the video player's RectTransform with DOTween and
 * fades in its own UI, ClearEvent and CancelEvent undo that, and Update receives the current
 * playback position. Several states share one pattern: they pause playback when the position
 * crosses the next entry of PauseTimes, or jump back to LoopStart when HasLoop is set. Objects
 * that ExecuteEvent creates or captures (list view, spectrogram, saved anchors) are what
 * ClearEvent and Update later use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveVideoMiniGameState : InteractiveVideoMenuPage.IMenuStateInfo
{
    // -------------------------
    // PUBLIC MEMBER PROPERTIES AND VARIABLES
    // -------------------------


    public List<TimeSpan> PauseTimes;

    // -------------------------
    // PRIVATE MEMBER VARIABLES AND CONSTANTS
    // -------------------------

    private const float kShowDuration = 1.0f;

    /// <summary>
    /// Position from the previous Update, so a pause mark is detected only on the single update
    /// where playback moves from at-or-before it to past it.
    /// </summary>
    private TimeSpan _prevTimePos;
    /// <summary>
    /// Index into PauseTimes of the next mark to watch; it is clamped to the last entry once every
    /// mark has been passed.
    /// </summary>
    private int _pauseIndex = 0;
    /// <summary>
    /// Becomes false after the last pause mark is passed, which stops further pauses.
    /// </summary>
    private bool _shouldPause = true;


    // -------------------------
    // IMenuStateInfo INTERFACE
    // -------------------------

    public TimeRange ActiveTimeRange { get; set; }
    /// <summary>
    /// Position that Update seeks back to once playback runs past LoopDuration.
    /// </summary>
    public TimeSpan LoopStart { get; set; }
    public TimeSpan LoopDuration { get; set; }
    public bool HasLoop { get; set; }


    // -------------------------
    // PUBLIC MEMBER METHODS
    // -------------------------

    public void ExecuteEvent(InteractiveVideoMenuPage ctrl)
    {
        // Deferred so the minigame is set up only after the button fade finishes inside
        // ShowMinigameArea.
        System.Action mms = () => ctrl.SetupMiniGame();
        ShowMinigameArea(ctrl, 900f, mms);
    }

    public void ClearEvent(InteractiveVideoMenuPage ctrl)
    {
         // Slides the left edge back to 0 and fades the option buttons out; the area is disabled
         // right away rather than when the tween ends.
         ShowMinigameArea(ctrl, 0f, null);
         ctrl.DisableMinigameArea();
    }

    public void Update(TimeSpan timePos, InteractiveVideoMenuPage ctrl)
    {
        // A loop takes priority, so pause marks are ignored while HasLoop is set.
        if (HasLoop)
        {
            // LoopDuration is compared with the playback position directly, e.g. LoopStart 5s and
            // LoopDuration 12s make the player jump to 5s whenever the position passes 12s.
            if (timePos > LoopDuration)
            {
                ctrl.UIVideoPlayer.CurrentPlaybackTime = LoopStart;
            }
        }
        else if (PauseTimes.Count > 0)
        {
            // With PauseTimes [10s], an update from 9.9s to 10.1s pauses; the next update from
            // 10.1s to 10.2s takes the else branch and moves past that mark.
            if (_shouldPause && _prevTimePos <= PauseTimes[_pauseIndex] && timePos > PauseTimes[_pauseIndex])
            {

                ctrl.UIVideoPlayer.OnPauseButtonPressed();
            }
            else if (timePos > PauseTimes[_pauseIndex])
            {
                _pauseIndex++;
                if (_pauseIndex >= PauseTimes.Count)
                {
                    // Past the last mark the index stays on the last entry, so the lookups above
                    // remain in range on later updates.
                    _pauseIndex = PauseTimes.Count - 1;
                    _shouldPause = false;
                }
            }
        }

        _prevTimePos = timePos;
    }

    public void CancelEvent(InteractiveVideoMenuPage ctrl)
    {
        ctrl.DisableMinigameArea();
    }


    // -------------------------
    // PRIVATE MEMBER METHODS
    // -------------------------

    private void ShowMinigameArea(InteractiveVideoMenuPage ctrl, float show, Action onComplete)
    {
        // Returning early here also skips onComplete, so SetupMiniGame never runs without the
        // video player rect and the canvas group.
        var rt = ctrl.UIVideoPlayer.transform as RectTransform;
        if (rt == null || ctrl.OptionButtonsCanvasGroup == null) return;

        // Tweens only the left offset (offsetMin.x) to show, keeping the bottom offset, over
        // kShowDuration.
        DOTween.To(() => rt.offsetMin, dur => rt.offsetMin = dur, new Vector2(show, rt.offsetMin.y), kShowDuration);
        // Buttons become fully visible only at show of 900 or more; ClearEvent's 0 fades them to
        // 0.
        ctrl.OptionButtonsCanvasGroup.DOFade(show < 900f ? 0f : 1f, kShowDuration)
             .OnComplete(() =>
             {
                if(onComplete != null) onComplete();
             });
    }
}

public class InteractiveVideoNotShowingChoicesMenuState : InteractiveVideoMenuPage.IMenuStateInfo
{
    // -------------------------
    // PUBLIC MEMBER PROPERTIES AND VARIABLES
    // -------------------------


    public List<TimeSpan> PauseTimes;
    /// <summary>
    /// Options handed to the page when this state is shown; ClearEvent replaces them with null.
    /// </summary>
    public List<InteractiveVideoMenuLevelData> DisplayedOptions;


    // -------------------------
    // PRIVATE MEMBER VARIABLES AND CONSTANTS
    // -------------------------
    
    private const float kShowDuration = 1.0f;

    /// <summary>
    /// Previous playback position, used to detect the update on which a pause mark is crossed.
    /// </summary>
    private TimeSpan _prevTimePos;
    private int _pauseIndex = 0;
    private bool _shouldPause = true;


    // -------------------------
    // IMenuStateInfo INTERFACE
    // -------------------------

    public TimeRange ActiveTimeRange { get; set; }
    public TimeSpan LoopStart { get; set; }
    public TimeSpan LoopDuration { get; set; }
    public bool HasLoop { get; set; }


    // -------------------------
    // PUBLIC MEMBER METHODS
    // -------------------------

    public void ExecuteEvent(InteractiveVideoMenuPage ctrl)
    {
        // Raising the player's bottom edge by 150 makes room for the option buttons, and the
        // options are filled in at once rather than after the fade.
        ShowButtons(ctrl, 150f);
        ctrl.SetupVisibleOptions(DisplayedOptions);
    }

    public void ClearEvent(InteractiveVideoMenuPage ctrl)
    {
        // The options are cleared only after the fade out completes, so the buttons stay populated
        // while they fade.
        System.Action mms = () => ctrl.SetupVisibleOptions(null);
        ShowButtons(ctrl, 0f, mms); 
    }

    public void Update(TimeSpan timePos, InteractiveVideoMenuPage ctrl)
    {
        if (HasLoop)
        {
            if (timePos > LoopDuration)
            {
                ctrl.UIVideoPlayer.CurrentPlaybackTime = LoopStart;
            }
        }
        else if (_shouldPause && PauseTimes.Count > 0)
        {
            // Unlike the minigame state, the _shouldPause test sits in the outer condition, so
            // this whole block is skipped once the last mark has been passed.
            if (_prevTimePos <= PauseTimes[_pauseIndex] && timePos > PauseTimes[_pauseIndex])
            {

                ctrl.UIVideoPlayer.OnPauseButtonPressed();
            }
            else if (timePos > PauseTimes[_pauseIndex])
            {
                _pauseIndex++;
                if (_pauseIndex >= PauseTimes.Count)
                {
                    _pauseIndex = PauseTimes.Count - 1;
                    _shouldPause = false;
                }
            }
        }

        _prevTimePos = timePos;
    }

    public void CancelEvent(InteractiveVideoMenuPage ctrl)
    {
    }


    // -------------------------
    // PRIVATE MEMBER METHODS
    // -------------------------

    private void ShowButtons(InteractiveVideoMenuPage ctrl, float show, Action onComplete = null)
    {
        // Both the player rect and the buttons' canvas group are needed; without either, nothing
        // moves and onComplete is never invoked.
        var rt = ctrl.UIVideoPlayer.transform as RectTransform;
        if (rt == null || ctrl.OptionButtonsCanvasGroup == null) return;

        // Buttons accept input only when the shown height is at least 150, so they stop reacting
        // as soon as ClearEvent starts fading them out.
        ctrl.OptionButtonsCanvasGroup.interactable = show >= 150f ? true : false;
        // Tweens only the bottom offset (offsetMin.y), leaving the left offset as it is.
        DOTween.To(() => rt.offsetMin, dur => rt.offsetMin = dur, new Vector2(rt.offsetMin.x, show), kShowDuration);
        ctrl.OptionButtonsCanvasGroup.DOFade(show < 150f ? 0f : 1f, kShowDuration)
            .OnComplete(() =>
            {
                if (onComplete != null) onComplete();
            });
    }
}

public class InteractiveVideoSongMenuState : InteractiveVideoMenuPage.IMenuStateInfo
{
    // -------------------------
    // PUBLIC MEMBER PROPERTIES AND VARIABLES
    // -------------------------

    public InteractiveVideoSongData SongData;
    public float JumpPosition;

    // -------------------------
    // IMenuStateInfo INTERFACE
    // -------------------------

    public TimeRange ActiveTimeRange { get; set; }
    public TimeSpan LoopStart { get; set; }
    public TimeSpan LoopDuration { get; set; }
    public bool HasLoop { get; set; }


    // -------------------------
    // PUBLIC MEMBER METHODS
    // -------------------------

    public void ExecuteEvent(InteractiveVideoMenuPage ctrl)
    {
        // An explicit SongAction wins; otherwise a song command is built from the id and part,
        // e.g. SongId 5 and SongPart 2 give "[song]:5:2".
        var songCmd = SongData.SongAction;
        if (string.IsNullOrEmpty(songCmd))
        {
            songCmd = string.Format("[song]:{0}:{1}", SongData.SongId, SongData.SongPart);
        }

        // The command goes through the page singleton's ProcessAction rather than through ctrl.
        MenuPage<InteractiveVideoMenuPage>.Instance.ProcessAction(songCmd);
    }

    public void ClearEvent(InteractiveVideoMenuPage ctrl){ }

    public void Update(TimeSpan timePos, InteractiveVideoMenuPage ctrl) { }

    public void CancelEvent(InteractiveVideoMenuPage ctrl){ }
}

public class InteractiveVideoSongSelectionMenuState : InteractiveVideoMenuPage.IMenuStateInfo
{
    // -------------------------
    // PUBLIC MEMBER PROPERTIES AND VARIABLES
    // -------------------------
    
    public List<TimeSpan> PauseTimes;
    /// <summary>
    /// Items loaded into the list view created by ExecuteEvent.
    /// </summary>
    public List<InteractiveVideoSongData> DisplayedSongData;


    // -------------------------
    // PRIVATE MEMBER VARIABLES AND CONSTANTS
    // -------------------------

    const float kShowDuration = 0.5f;

    /// <summary>
    /// Created by ExecuteEvent under the page's Content; ShowSlidableListView and DeleteListView
    /// use it afterwards.
    /// </summary>
    InteractiveVideoSongPooledListView _songPooledListView;
    TimeSpan _prevTimePos;
    int _pauseIndex = 0;
    bool _shouldPause = true;

    // -------------------------
    // IMenuStateInfo INTERFACE
    // -------------------------

    public TimeRange ActiveTimeRange { get; set; }
    public TimeSpan LoopStart { get; set; }
    public TimeSpan LoopDuration { get; set; }
    public bool HasLoop { get; set; }


    // -------------------------
    // PUBLIC MEMBER METHODS
    // -------------------------

    public void CancelEvent(InteractiveVideoMenuPage ctrl)
    {
        // Cancelling hides and destroys the list exactly like a normal clear.
        ClearEvent(ctrl);
    }

    public void ClearEvent(InteractiveVideoMenuPage ctrl)
    {
        // The list view is destroyed only after its fade out finishes.
        ShowSlidableListView(ctrl, 0f, DeleteListView);
    }

    public void ExecuteEvent(InteractiveVideoMenuPage ctrl)
    {
        // Create the list view
        var rt = ctrl.Content.transform as RectTransform;
        if (rt == null) return;

        // A fresh list view is instantiated each time the state executes.
        _songPooledListView = InstantiateExtensions.InstantiateUGUI<InteractiveVideoSongPooledListView>(rt, ctrl.SongPooledListViewPrefab, false);
        _songPooledListView.AddItems(DisplayedSongData, false);

        // A negative show fades the list in (alpha 1), and 0 fades it out.
        ShowSlidableListView(ctrl, -600f, null);
    }

    public void Update(TimeSpan timePos, InteractiveVideoMenuPage ctrl)
    {
        // PauseTimes is indexed before its count is checked, so this state expects at least one
        // entry; this crossing test is not gated by _shouldPause.
        if(_prevTimePos <= PauseTimes[_pauseIndex] && timePos > PauseTimes[_pauseIndex])
        {
            ctrl.UIVideoPlayer.OnPauseButtonPressed();
        }
        else if (_shouldPause && PauseTimes.Count > 0 && timePos > PauseTimes[_pauseIndex])
        {
            _pauseIndex++;
            if(_pauseIndex >= PauseTimes.Count)
            {
                _pauseIndex = PauseTimes.Count - 1;
                _shouldPause = false;
            }
        }
        _prevTimePos = timePos;
    }


    // -------------------------
    // PRIVATE MEMBER METHODS
    // -------------------------

    private void ShowSlidableListView(InteractiveVideoMenuPage ctrl, float show, Action onComplete)
    {
        var rt = ctrl.UIVideoPlayer.transform as RectTransform;
        if (rt == null) return;

        // Tweens the player's offsetMax toward x = show, taking y from offsetMin, over
        // kShowDuration of 0.5s.
        DOTween.To(() => rt.offsetMax, dur => rt.offsetMax = dur, new Vector2(show, rt.offsetMin.y), kShowDuration);
        // Reads the CanvasGroup from the list view created in ExecuteEvent, so ExecuteEvent must
        // have run first.
        _songPooledListView.GetComponent<CanvasGroup>().DOFade(show >= 0f ? 0 : 1.0f, kShowDuration)
            .OnComplete(() =>
            {
            if (onComplete != null) onComplete();
            });
    }

    private void DeleteListView()
    {
        // Nothing to remove if ExecuteEvent never created the list view.
        if (_songPooledListView == null) return;

        MonoBehaviour.Destroy(_songPooledListView.gameObject);
    }
}

public class InteractiveVideoSpectrogramState : InteractiveVideoMenuPage.IMenuStateInfo
{
    // -------------------------
    // PUBLIC MEMBER PROPERTIES AND VARIABLES
    // -------------------------

    public TimeRange DrawingTimeRange { get; set; }
    /// <summary>
    /// Passed to the spectrogram's Initialize along with ctrl.Wel.
    /// </summary>
    public float SweepDuration;

    // -------------------------
    // PRIVATE MEMBER VARIABLES AND CONSTANTS
    // -------------------------

    const float kShowDuration = 1.0f; 
    const float kFadeDuration = .5f;
    const float kScaleDuration = .25f;
    const float kMaxScale = .75f;
    /// <summary>
    /// Seconds before DrawingTimeRange.Start during which the microphone countdown is shown.
    /// </summary>
    const double kTimeOffset = 3.0;

    InteractiveVideoSpectrogram _spectrogram;

    /// <summary>
    /// Reused for the microphone icon's scale; only x and y change, so z stays 1.
    /// </summary>
    Vector3 _scaleModifier = new Vector3(1f, 1f, 1f);

    /// <summary>
    /// Snapshot of the minigame area's anchorMax, sizeDelta and anchoredPosition, so ClearEvent can
    /// undo the layout that ExecuteEvent applies; anchorMin is not captured.
    /// </summary>
    struct AnchorsData
    {
        Vector2 anchorMax;
        Vector2 sizeDelta;
        Vector2 pos;

        public AnchorsData(RectTransform rt)
        {
            anchorMax = rt.anchorMax;
            sizeDelta = rt.sizeDelta;
            pos = rt.anchoredPosition;
        }

        public void Apply(RectTransform rt)
        {
            rt.anchorMax = anchorMax;
            rt.sizeDelta = sizeDelta;
            rt.anchoredPosition = pos;
        }
    }
    /// <summary>
    /// Filled by ExecuteEvent and applied back in ClearEvent.
    /// </summary>
    AnchorsData _anchorData;


    // -------------------------
    // IMenuStateInfo INTERFACE
    // -------------------------

    public TimeRange ActiveTimeRange { get; set; }
    public TimeSpan LoopStart { get; set; }
    public TimeSpan LoopDuration { get; set; }
    public bool HasLoop { get; set; }


    // -------------------------
    // PUBLIC MEMBER METHODS
    // -------------------------

    public void ExecuteEvent(InteractiveVideoMenuPage ctrl)
    {
        // Without Content or the prefab, nothing is shown and _spectrogram stays null, which makes
        // Update do nothing.
        if (ctrl.Content == null || ctrl.SpectrogramPrefab == null) return;

        var rt = ctrl.Content.transform as RectTransform;
        var rtRect = rt.rect;
        // The player is pushed right by half the content width, e.g. 1600 wide content gives a
        // left offset of 800.
        var showVal = rtRect.width / 2;

        // move out vid ctrl, then make and move in spectrogram
        ShowSlidableVideoPlayer(ctrl, showVal, null);
    
        // move spectro-gram area
        var targetTransform = ctrl.MinigameArea;
        // Saves the area's layout before it is rearranged, for ClearEvent to restore.
        _anchorData = new AnchorsData(targetTransform);

        // Puts the area's right anchor at the horizontal midpoint and zeroes its size delta and
        // position, so it spans exactly its anchors.
        targetTransform.anchorMax = new Vector2(.5f, 1f);
        targetTransform.sizeDelta = Vector2.zero;
        targetTransform.anchoredPosition = Vector2.zero;

        targetTransform.gameObject.SetActive(true);

        // make spectrogram with properties
        _spectrogram = InstantiateExtensions.InstantiateUGUI<InteractiveVideoSpectrogram>(targetTransform, ctrl.SpectrogramPrefab, false);
        if(_spectrogram != null)
        {
            _spectrogram.Initialize(ctrl.Wel, SweepDuration);
            _spectrogram.MainCanvasGroup.alpha = 0.0f;
            _spectrogram.MainCanvasGroup.DOFade(1.0f, kFadeDuration);

            // Cached for UpdateRecordingIndicator, which scales the icon every frame.
            _microphoneTransform = _spectrogram.MicrophoneIconImage.rectTransform;
        }
    }

    public void ClearEvent(InteractiveVideoMenuPage ctrl)
    {
        if(_spectrogram != null)
        {
            // Alpha is reset to 1 first so the fade out always starts fully visible.
            _spectrogram.MainCanvasGroup.alpha = 1.0f;
            _spectrogram.MainCanvasGroup.DOFade(0f, kFadeDuration).OnComplete(() =>
                {
                    // Tear down, sliding the player back and destroying the object all wait until
                    // the fade out finishes.
                    _spectrogram.DeInitialize();
                    ShowSlidableVideoPlayer(ctrl, 0f, null);
                    UnityEngine.Object.Destroy(_spectrogram.gameObject);
                });
        }

        var ct = ctrl.MinigameArea;
        // The area's layout is restored and the area hidden at once, without waiting for the fade.
        _anchorData.Apply(ct);
        ct.gameObject.SetActive(false);
    }

    public void Update(TimeSpan timePos, InteractiveVideoMenuPage ctrl)
    {
        UpdateRecordingIndicator(timePos);
        UpdateRecording(timePos);
    }
    
    public void CancelEvent(InteractiveVideoMenuPage ctrl)
    {
    }


    // -------------------------
    // PRIVATE MEMBER METHODS
    // -------------------------

    private void UpdateRecording(TimeSpan timePos)
    {
        if (_spectrogram == null) return;

        // Both ends are exclusive, so no UpdateUI happens exactly at Start or End.
        var shouldRecord = DrawingTimeRange.Start < timePos && timePos < DrawingTimeRange.End;

        if (shouldRecord)
        {
            _spectrogram.UpdateUI();
        }
    }

    private void ShowSlidableVideoPlayer(InteractiveVideoMenuPage ctrl, float show, Action onComplete)
    {
        var rt = ctrl.UIVideoPlayer.transform as RectTransform;
        if (rt == null) return;

        // Tweens only the player's left offset (offsetMin.x) to show; ClearEvent's 0 moves it
        // back.
        DOTween.To(()=> rt.offsetMin, dur=>rt.offsetMin = dur, new Vector2(show, rt.offsetMin.y), kShowDuration)
            .OnComplete(() => { if (onComplete != null) onComplete(); }); ;
    }

    /// <summary>
    /// Assigned in ExecuteEvent only when the spectrogram was created.
    /// </summary>
    private RectTransform _microphoneTransform;

    private void UpdateRecordingIndicator(TimeSpan timePos)
    {
        if (_spectrogram == null || _spectrogram.MicrophoneIndicator == null || _spectrogram.MicrophoneTimerLabel == null || _spectrogram.MicrophoneIconImage == null) return;

        // Positive while playback has not reached DrawingTimeRange.Start.
        var remainingStartingTime = DrawingTimeRange.Start - timePos;
        // Shown only while between 0 and 3 seconds remain, e.g. 2.25s remaining shows it, 3.5s or
        // any time after Start hides it.
        var shouldShowIndicator = (remainingStartingTime.TotalSeconds > 0 && remainingStartingTime.TotalSeconds <= kTimeOffset);

        _spectrogram.MicrophoneIndicator.SetActive(shouldShowIndicator);

        if (shouldShowIndicator)
        {
            // With 2.25s remaining the label reads "2:250", taken from the Seconds and
            // Milliseconds parts.
            _spectrogram.MicrophoneTimerLabel.text = string.Format("{0}:{1}", remainingStartingTime.Seconds, remainingStartingTime.Milliseconds);

            // Scale follows the sub-second part of the remaining time, in the range 1 to just
            // under 2; 2.25s remaining gives 1.25, and it jumps back toward 1 at each whole
            // second.
            float scale = 1+ 1f*(remainingStartingTime.Milliseconds/1000f); 
            _scaleModifier.x = scale;
            _scaleModifier.y = scale;

            _microphoneTransform.localScale = _scaleModifier;
        }
    }
}
