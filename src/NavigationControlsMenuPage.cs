/*
 * Shows a collapsible panel of named keytimes for the exercise audio track: one row per keytime
 * that seeks to its time, previous and next buttons, and the title of the current range. Show
 * stores the keytime array and resets the current index. An outside caller then reports the
 * current range through CurrentKeytimeIndexChanged. The buttons and rows seek the audio track
 * relative to that index. Open state is tracked in panelIsOpened and toggled with DOTween
 * animations.
 */
using System;
using DG.Tweening;
using LanleTor;
using UnityEngine;
using UnityEngine.UI;

public class NavigationControlsMenuPage : AnimatedMenuPage<NavigationControlsMenuPage> {
    /// <summary>
    /// Converted into JumpToPreviousThreshold, the window in which the previous button goes back a
    /// whole range.
    /// </summary>
    private const double PreviousTrackOffsetInSeconds = 1d;
    private const float AnimationDuration = 0.2f;
    private const float MenuOpenedImageZRotation = 90f;
    private const float MenuClosedImageZRotation = -90f;

    /// <summary>
    /// The open and closed panel sizes; SetPanelIsOpened tweens between them.
    /// </summary>
    private static readonly Vector2 MenuOpenedPanelSizeDelta = new Vector2(380, 320);
    private static readonly Vector2 MenuClosedPanelSizeDelta = new Vector2(300, 90);
    private static readonly TimeSpan JumpToPreviousThreshold = TimeSpan.FromSeconds(PreviousTrackOffsetInSeconds);

    private UsePracticeSectionProcessor.KeytimeData[] keytimeArray;

    public Button PreviousTrackButton;
    public Button NextTrackButton;
    public Button OpenCloseMenuButton;
    public Image OpenCloseMenuButtonImage;
    public Text TrackTitleLabel;
    public RectTransform PanelRectTransform;
    public CanvasGroup ScrollRectCanvasGroup;
    public RectTransform ScrollContentViewRectTransform;
    public NavigationControlsRow NavigationRowPrefab;

    /// <summary>
    /// Awake collapses the panel without animation, so the first toggle opens it.
    /// </summary>
    private bool panelIsOpened = true;
    
    /// <summary>
    /// Starts at minus one second; PreviousTrackButtonPressed measures the time spent in the
    /// current range from this value.
    /// </summary>
    private TimeSpan lastUpdatedPlaybackPosition = TimeSpan.FromSeconds(-1);
    /// <summary>
    /// At -1 no range is current, so the title and previous button are hidden, while the next
    /// button can still reach index 0.
    /// </summary>
    private int currentKeytimeIndex = -1;
    
    public static void Show(UsePracticeSectionProcessor.KeytimeData[] keytimes) {
        CreateInstance();
        Instance.ShowInstance(keytimes);
    }

    private void ShowInstance(UsePracticeSectionProcessor.KeytimeData[] keytimes) {
        keytimeArray = keytimes;
        // The index is reset so that a range from an earlier keytime array does not carry over to
        // the new one.
        currentKeytimeIndex = -1;
        Open();
        RefreshKeytimeListUserInterface();
        RefreshCurrentRangeUserInterface();
    }

    /// <summary>
    /// An index outside the array is ignored and the last valid range stays current, so its title
    /// keeps showing.
    /// </summary>
    public void CurrentKeytimeIndexChanged(int keytimeIndex) {
        if (keytimeIndex < 0 || keytimeIndex >= keytimeArray.Length) {
            // Expected to receive index -1 in case we're not in a range
            return;
        }

        currentKeytimeIndex = keytimeIndex;
        RefreshCurrentRangeUserInterface();
    }

    /// <summary>
    /// Calling this with no instance does nothing.
    /// </summary>
    public static void Hide() {
        if (Instance == null) {
            return;
        }

        Instance.Close();
    }

    /// <summary>
    /// The keytime array is still null here, so both refreshes hide every button, the title and
    /// every row.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        RefreshCurrentRangeUserInterface();
        RefreshKeytimeListUserInterface();
        SetPanelIsOpened(false, false);
    }

    // ReSharper disable once UnusedMember.Global
    public void PreviousTrackButtonPressed() {
        if (keytimeArray == null || currentKeytimeIndex < 0) {
            return;
        }

        var currentRange = keytimeArray[currentKeytimeIndex];
        var timeSinceSectionStarted = lastUpdatedPlaybackPosition - currentRange.Time;
        
        var previousIndex = currentKeytimeIndex - 1;
        // Example: a range starts at 10 s; at 10.5 s, 0.5 s is under the 1 s threshold, so the
        // seek goes to the previous range's start; at 14 s it restarts the current range at 10 s.
        // The first range always restarts.
        var shouldJumpToPrevious = timeSinceSectionStarted < JumpToPreviousThreshold && previousIndex >= 0;
        var jumpTime = shouldJumpToPrevious ? keytimeArray[previousIndex].Time : currentRange.Time;
        
        LanleTor.Instance.GetExerciseAudioTrack().SeekPlaybackPosition(jumpTime, true, true);
    }
    
    // ReSharper disable once UnusedMember.Global
    public void NextTrackButtonPressed() {
        // From index -1 this targets keytime 0; past the last keytime nothing happens.
        var nextIndex = currentKeytimeIndex + 1;
        if (keytimeArray == null || nextIndex >= keytimeArray.Length) {
            return;
        }

        var jumpTime = keytimeArray[nextIndex].Time;
        LanleTor.Instance.GetExerciseAudioTrack().SeekPlaybackPosition(jumpTime, true, true);
    }

    // ReSharper disable once UnusedMember.Global
    public void MenuButtonPressed() {
        SetPanelIsOpened(!panelIsOpened);
    }

    private void SetPanelIsOpened(bool value, bool animate = true) {
        // With animate false the duration is zero, so the image rotation, the fade and the resize
        // reach their targets at once.
        var animationDuration = animate ? AnimationDuration : 0f;
        var imageRotation = value ? MenuOpenedImageZRotation : MenuClosedImageZRotation;
        var targetTransparency = value ? 1f : 0f;
        var targetSizeDelta = value ? MenuOpenedPanelSizeDelta : MenuClosedPanelSizeDelta;

        OpenCloseMenuButtonImage.rectTransform
            .DORotate(new Vector3(0f, 0f, imageRotation), animationDuration)
            .SetEase(Ease.OutExpo);
        
        ScrollRectCanvasGroup
            .DOFade(targetTransparency, animationDuration)
            .SetEase(Ease.OutExpo);
        PanelRectTransform
            .DOSizeDelta(targetSizeDelta, animationDuration, false)
            .SetEase(Ease.OutExpo);

        // The flag is set after the tweens start; MenuButtonPressed toggles from it.
        panelIsOpened = value;
    }

    /// <summary>
    /// Existing child rows are reused and only the missing ones are instantiated. Rows beyond the
    /// keytime count are hidden, not destroyed.
    /// </summary>
    private void RefreshKeytimeListUserInterface() {
        var rowCount = ScrollContentViewRectTransform.childCount;
        var keytimeCount = (keytimeArray != null) ? keytimeArray.Length : 0;

        if (rowCount < keytimeCount) {
            InstantiateRows(keytimeCount - rowCount);
        }

        // childCount is read again here so that rows just instantiated are included.
        for (var i = 0; i < ScrollContentViewRectTransform.childCount; i++) {
            var row = ScrollContentViewRectTransform.GetChild(i).GetComponent<NavigationControlsRow>();
            if (row == null) {
                continue;
            }

            if (i < keytimeCount) {
                // Each iteration captures its own keytimeInfo, so each row's listener seeks to its
                // own keytime.
                var keytimeInfo = keytimeArray[i];
                row.RowLabel.text = keytimeInfo.Title;
                // Rows are reused between shows, so old listeners are removed; otherwise one click
                // would run the handlers from earlier arrays as well.
                row.MainButton.onClick.RemoveAllListeners();
                row.MainButton.onClick.AddListener(() => {
                    LanleTor.Instance.GetExerciseAudioTrack().SeekPlaybackPosition(keytimeInfo.Time, true);
                });
                row.gameObject.SetActive(true);
            } else {
                row.gameObject.SetActive(false);
            }
        }
    }

    private void RefreshCurrentRangeUserInterface() {
        var nextIndex = currentKeytimeIndex + 1;
        var prevIndex = currentKeytimeIndex - 1;

        // Example: index 0 of 3 keytimes gives no previous button, a next button for index 1, and
        // the title of keytime 0.
        var hasPrevious = keytimeArray != null && prevIndex >= 0;
        var hasNext = keytimeArray != null && nextIndex < keytimeArray.Length;
        var hasCurrent = keytimeArray != null && currentKeytimeIndex >= 0 && currentKeytimeIndex < keytimeArray.Length;

        PreviousTrackButton.gameObject.SetActive(hasPrevious);
        NextTrackButton.gameObject.SetActive(hasNext);
        TrackTitleLabel.gameObject.SetActive(hasCurrent);

        if (hasCurrent) {
            TrackTitleLabel.text = keytimeArray[currentKeytimeIndex].Title;
        }
    }

    private void InstantiateRows(int keytimeRowsToInstantiate) {
        // A zero or negative count creates nothing.
        if (keytimeRowsToInstantiate <= 0) {
            return;
        }

        for (var i = 0; i < keytimeRowsToInstantiate; i++) {
            ScrollContentViewRectTransform.InstantiateUGUI(NavigationRowPrefab, false);
        }
    }
}
