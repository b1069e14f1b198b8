/*
 * Runs the editor's top toolbar. Pointer clicks on its buttons either send an EditorAction through
 * the injected callback (play, skip to beginning) or open one of five option popups anchored below
 * the clicked button. InjectDependencies must run before any click or popup call, because the
 * popups are built from the canvas and callbacks stored there. The bar keeps the state the popups
 * display (backing-track presence, manual sync, synth and click playback), copies it into a popup
 * when it opens, and pushes changes into any popup already open. Each popup reports its close back
 * here to clear its button highlight, and closing the grid popup also hands the chosen division to
 * the change callback.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class EditorTopBar : MonoBehaviour
{
    [SerializeField]
    private BarsPopup barsPopupPrefab;
    [SerializeField]
    private BackingTrackPopup backingTrackPopupPrefab;
    [SerializeField]
    private PlaybackPopup playbackPopupPrefab;
    [SerializeField]
    private GridDivisionPopup gridDivisionPopupPrefab;
    [SerializeField]
    private ZoomPopup zoomPopupPrefab;
    [SerializeField]
    private AlignAudioInfoTextControls alignAudioInfoTextControlsPrefab;

    [SerializeField]
    private Button playButton;
    [SerializeField]
    private Button skipToBeginningButton;
    [SerializeField]
    private Transform alignAudioInfoTextParent;
    [SerializeField]
    private Button backingTrackOptionsButton;
    [SerializeField]
    private Button barsOptionsButton;
    [SerializeField]
    private Button playbackOptionsButton;
    [SerializeField]
    private Button gridOptionsButton;
    [SerializeField]
    private Text gridOptionsButtonText;
    [SerializeField]
    private Button zoomButton;
    [SerializeField]
    private Color buttonIconNormalColor;
    [SerializeField]
    private Color buttonIconHighlightColor;
    [SerializeField]
    private Color buttonHighlightActiveColor;

    /// <summary>
    /// Passed as the position argument, with ExtensionMethods.CanvasCoordinateExtensions.Direction.UP, when the matching toolbar button is
    /// clicked.
    /// </summary>
    private readonly Vector2 barsPopupOffset = new Vector2(0, -175);
    /// <summary>
    /// Same role for the other option buttons; the playback and zoom popups are also shifted 80 and
    /// 85 units left of their buttons.
    /// </summary>
    private readonly Vector2 backingTrackPopupOffset = new Vector2(0, -205);
    private readonly Vector2 playbackPopupOffset = new Vector2(-80, -145);
    private readonly Vector2 gridPopupOffset = new Vector2(0f, -255f);
    private readonly Vector2 zoomPopupOffset = new Vector2(-85, -140);

    /// <summary>
    /// Hold the popup currently opened by this bar; the open methods use a non-null field to refuse
    /// a second copy.
    /// </summary>
    private BackingTrackPopup backingTrackPopup;
    private BarsPopup barsPopup;
    private PlaybackPopup playbackPopup;
    private GridDivisionPopup gridDivisionPopup;
    private ZoomPopup zoomPopup;
    private AlignAudioInfoTextControls alignAudioInfoText;

    /// <summary>
    /// Copied into each backing-track or bars popup as it opens, so a popup opened later still
    /// reflects the latest state.
    /// </summary>
    private bool hasBackingTrack;
    private bool isManualSyncActive;

    private Canvas parentCanvas;
    private ActionWithGameObjectCallback editorActionCallback;
    private Func<bool> automaticControlsActiveCallback;
    private Func<GridDivision> getGridDivisionCallback;
    private Action<GridDivision> changeGridDivisionCallback;
    /// <summary>
    /// Backing field for IsInBarsEditMode; ToggleBarsEditMode reads it to pick the bars icon color.
    /// </summary>
    private bool isBarsEditModeActive;

    public bool IsInBarsEditMode
    {
        get
        {
            return isBarsEditModeActive;
        }
        // The flag is stored before ToggleBarsEditMode runs because that method reads it; setting
        // either value also closes an open bars popup.
        set
        {
            isBarsEditModeActive = value;
            ToggleBarsEditMode();
        } 
    }

    /// <summary>
    /// Only the backing-track, bars and playback popups count here; an open grid or zoom popup
    /// leaves this false.
    /// </summary>
    public bool IsPopupOpen
    {
        get
        {
            return (backingTrackPopup != null || barsPopup != null || playbackPopup != null);
        }
    }

    /// <summary>
    /// Write-only: it only updates the grid button's label and does not change the popup or the
    /// callbacks.
    /// </summary>
    public GridDivision GridDivision
    {
        set
        {
            gridOptionsButtonText.text = value.GetAsText();
        }
    }

    /// <summary>
    /// Remembered here so a playback popup opened later starts with the same toggles.
    /// </summary>
    public bool IsSynthPlaybackActive { get; private set; }
    public bool IsClickPlaybackActive { get; private set; }

    public void InjectDependencies(Canvas parentCanvas, ActionWithGameObjectCallback editorActionCallback,
        Func<bool> automaticControlsActiveCallback, Func<GridDivision> getGridDivisionCallback, Action<GridDivision> changeGridDivisionCallback)
    {
        this.parentCanvas = parentCanvas;
        this.editorActionCallback = editorActionCallback;
        this.automaticControlsActiveCallback = automaticControlsActiveCallback;
        this.getGridDivisionCallback = getGridDivisionCallback;
        this.changeGridDivisionCallback = changeGridDivisionCallback;
    }

    /// <summary>
    /// No popup exists yet at this point, so SetBackingTrackActive only writes the current flag
    /// back.
    /// </summary>
    protected void Awake()
    {
        AddEventTriggers();
        SetBackingTrackActive(hasBackingTrack);
    }

    /// <summary>
    /// Looks up the play and pause icons by child name on each call, so those child names must
    /// match exactly. The zoom button is hidden while playing.
    /// </summary>
    public void SetPlayState(bool isPlaying)
    {
        playButton.transform.Find("PlayArrow").gameObject.SetActive(!isPlaying);
        playButton.transform.Find("PauseIcon").gameObject.SetActive(isPlaying);
        zoomButton.gameObject.SetActive(!isPlaying);
    }

    /// <summary>
    /// A playback popup passes its own GameObject as initiator; skipping the echo for that case
    /// stops the popup and the bar from calling each other endlessly. Any other initiator, such as
    /// the editor, is mirrored into an open popup.
    /// </summary>
    public void SetSynthPlaybackActive(bool isActive, GameObject initiator)
    {
        IsSynthPlaybackActive = isActive;

        // This function can be invoked from playbackPopup.SetSynthPlaybackActive
        // Make sure there's no infinite loop
        if (playbackPopup != null && initiator != playbackPopup.gameObject)
        {
            playbackPopup.SetSynthPlaybackActive(isActive, true);
        }
    }

    public void SetClickPlaybackActive(bool isActive, GameObject initiator)
    {
        IsClickPlaybackActive = isActive;

        // This function can be invoked from playbackPopup.SetClickPlaybackActive
        // Make sure there's no infinite loop
        if (playbackPopup != null && initiator != playbackPopup.gameObject)
        {
            playbackPopup.SetClickPlaybackActive(isActive, true);
        }
    }

    /// <summary>
    /// Does nothing when no bars popup is open, so the message is dropped.
    /// </summary>
    public void ShowBarsNoteAndClose(string error)
    {
        if (barsPopup == null)
        {
            return;
        }

        barsPopup.ShowNoteAndClose(error);
    }

    /// <summary>
    /// BarsEdit is always enabled, while BarsFill and BarsTrim are enabled only when a backing
    /// track is loaded.
    /// </summary>
    public void OpenBarsPopup(Transform parentTransform, Vector2 position, ExtensionMethods.CanvasCoordinateExtensions.Direction popupOrientation)
    {
        if (barsPopup != null)
        {
            return;
        }

        // The cast yields null if the prefab's component is not a BarsPopup, and the setup calls
        // below would then throw.
        barsPopup = GameObjectExtension.InstantiateUIPopup(barsPopupPrefab, parentCanvas, parentCanvas.transform, parentTransform, position, popupOrientation) 
            as BarsPopup;

        barsPopup.SetActionCallback(editorActionCallback);
        barsPopup.SetActionActive(EditorAction.BarsEdit, true);
        barsPopup.SetActionActive(EditorAction.BarsFill, hasBackingTrack);
        barsPopup.SetActionActive(EditorAction.BarsTrim, hasBackingTrack);
        barsPopup.SetOnCloseCallback(OnBarsPopupClosed);

        ShowButtonAsActive(barsOptionsButton, true);
    }

    public void CloseBarsPopup()
    {
        if (barsPopup == null)
        {
            return;
        }

        barsPopup.Close();
    }

    public void OpenBackingTrackPopup(Transform parentTransform, Vector2 position, ExtensionMethods.CanvasCoordinateExtensions.Direction popupOrientation)
    {
        if (backingTrackPopup != null)
        {
            return;
        }
        
        backingTrackPopup = GameObjectExtension.InstantiateUIPopup(backingTrackPopupPrefab, parentCanvas, parentCanvas.transform, parentTransform, position, popupOrientation)
            as BackingTrackPopup;

        backingTrackPopup.SetActionCallback(editorActionCallback);
        backingTrackPopup.SetManualSyncActive(isManualSyncActive, false);
        backingTrackPopup.SetActionActive(EditorAction.ManualAlign, hasBackingTrack);
        // The callback is invoked once per action, so AutoAlign and Transcribe are gated on the
        // same condition evaluated twice.
        backingTrackPopup.SetActionActive(EditorAction.AutoAlign, automaticControlsActiveCallback.Invoke());
        backingTrackPopup.SetActionActive(EditorAction.Transcribe, automaticControlsActiveCallback.Invoke());
        backingTrackPopup.SetOnCloseCallback(OnBackingTrackPopupClosed);

        ShowButtonAsActive(backingTrackOptionsButton, true);
    }

    public void OpenPlaybackPopup(Transform parentTransform, Vector2 position, ExtensionMethods.CanvasCoordinateExtensions.Direction popupOrientation)
    {
        if (playbackPopup != null)
        {
            return;
        }

        playbackPopup = GameObjectExtension.InstantiateUIPopup(playbackPopupPrefab, parentCanvas, parentCanvas.transform, parentTransform, position, popupOrientation)
            as PlaybackPopup;

        playbackPopup.SetActionCallback(editorActionCallback);
        playbackPopup.SetSynthPlaybackActive(IsSynthPlaybackActive, false);
        playbackPopup.SetClickPlaybackActive(IsClickPlaybackActive, false);
        playbackPopup.SetOnCloseCallback(OnPlaybackPopupClosed);

        ShowButtonAsActive(playbackOptionsButton, true);
    }

    /// <summary>
    /// Has no check on the field itself; the only duplicate guard is the Instance check in
    /// HandleGridButtonOnClick. The popup starts at the division read from the callback, and
    /// OnGridPopupClosed sends the final value back.
    /// </summary>
    public void OpenGridDivisionPopup(Transform parentTransform, Vector2 position, ExtensionMethods.CanvasCoordinateExtensions.Direction popupOrientation)
    {
        gridDivisionPopup = GameObjectExtension.InstantiateUIPopup(gridDivisionPopupPrefab, parentCanvas, parentCanvas.transform, parentTransform, position, popupOrientation) as GridDivisionPopup;
        gridDivisionPopup.GridDivision = getGridDivisionCallback.Invoke();
        gridDivisionPopup.SetOnCloseCallback(OnGridPopupClosed);

        ShowButtonAsActive(gridOptionsButton, true);
    }

    /// <summary>
    /// Places the popup at the anchor's world position, then adds the offset to the resulting
    /// anchored position. For example, offset (0, -175) on an anchored position of (40, 10) gives
    /// (40, -165). Scale is reset to one after reparenting.
    /// </summary>
    private void SetPopupParent(Transform popup, Transform popupParent, Transform parentTransform, Vector2 popupOffset)
    {
        popup.SetParent(popupParent);
        popup.position = parentTransform.position;
        popup.transform.GetComponent<RectTransform>().anchoredPosition = popupOffset + (popup.transform as RectTransform).anchoredPosition;
        popup.localScale = Vector3.one;
    }

    public void OpenZoomPopup(Transform parentTransform, Vector2 position, ExtensionMethods.CanvasCoordinateExtensions.Direction popupOrientation)
    {
        if (zoomPopup != null)
        {
            return;
        }
        
        zoomPopup = GameObjectExtension.InstantiateUIPopup(zoomPopupPrefab, parentCanvas, parentCanvas.transform, parentTransform, position, popupOrientation) as ZoomPopup;

        zoomPopup.SetActionCallback(editorActionCallback);
        zoomPopup.SetOnCloseCallback(OnZoomPopupClosed);

        ShowButtonAsActive(zoomButton, true);
    }

    /// <summary>
    /// Showing creates the alignment info text under its parent and highlights the backing-track
    /// icon; hiding destroys it and restores the icon. Either way the manual-sync flag follows the
    /// argument, and an open backing-track popup is updated too.
    /// </summary>
    public void ShowManualAlignControls(bool showControls)
    {
        if (showControls)
        {
            alignAudioInfoText = Instantiate<AlignAudioInfoTextControls>(alignAudioInfoTextControlsPrefab);
            // Unity's Instantiate appends "(Clone)" to the name, so the prefab's name is copied
            // back.
            alignAudioInfoText.name = alignAudioInfoTextControlsPrefab.name;
            alignAudioInfoTextParent.gameObject.SetActive(true);
            alignAudioInfoText.transform.SetParent(alignAudioInfoTextParent);
            alignAudioInfoText.GetComponent<RectTransform>().anchoredPosition = new Vector2(10, 30);
            // SetParent keeps world scale by default, so the local scale is reset to avoid
            // inheriting the parent's scale.
            alignAudioInfoText.transform.localScale = Vector3.one;

            // A DOTween punch of 0.1 in x and 0.2 in y over the waveform highlight duration, with
            // 10 vibrations and elasticity 1, draws attention to the new text.
            alignAudioInfoText.transform.DOPunchScale(new Vector3(0.1f, 0.2f, 0), WaveformVisualizer.HighlightTweenTime, 10, 1.0f);
            ChangeButtonIconColor(backingTrackOptionsButton, buttonIconHighlightColor);
        }
        else
        {
            alignAudioInfoTextParent.gameObject.SetActive(false);
            Destroy(alignAudioInfoText.gameObject);
            alignAudioInfoText = null;
            ChangeButtonIconColor(backingTrackOptionsButton, buttonIconNormalColor);
        }
        SetManualSyncActive(showControls);
    }

    /// <summary>
    /// Despite the name it does not flip the flag; it applies the current IsInBarsEditMode value to
    /// the bars icon color and closes the bars popup.
    /// </summary>
    public void ToggleBarsEditMode()
    {
        if (isBarsEditModeActive)
        {
            ChangeButtonIconColor(barsOptionsButton, buttonIconHighlightColor);
        }
        else
        {
            ChangeButtonIconColor(barsOptionsButton, buttonIconNormalColor);
        }

        CloseBarsPopup();
    }

    public void SetManualSyncActive(bool isActive)
    {
        isManualSyncActive = isActive;

        if (backingTrackPopup != null)
        {
            backingTrackPopup.SetManualSyncActive(isActive, true);
        }
    }

    /// <summary>
    /// Besides storing the flag for future popups, this updates the align and fill/trim actions of
    /// popups that are already open.
    /// </summary>
    public void SetBackingTrackActive(bool isActive)
    {
        hasBackingTrack = isActive;

        if (backingTrackPopup != null)
        {
            backingTrackPopup.SetActionActive(EditorAction.ManualAlign, isActive);
        }

        if (barsPopup != null)
        {
            barsPopup.SetActionActive(EditorAction.BarsFill, isActive);
            barsPopup.SetActionActive(EditorAction.BarsTrim, isActive);
        }
    }

    /// <summary>
    /// A value switches the text into showing the offset, while null switches that mode off; both
    /// are ignored when the manual-align controls are not shown.
    /// </summary>
    public void SetAudioInfoTextMoveAmount(TimeSpan? moveAmount)
    {
        if (alignAudioInfoText == null)
        {
            return;
        }

        if (moveAmount.HasValue)
        {
            alignAudioInfoText.ShowAlignAudioInfoTextMode(true);
            alignAudioInfoText.AudioMoveAmount = moveAmount.Value;
        }
        else
        {
            alignAudioInfoText.ShowAlignAudioInfoTextMode(false);
        }
    }

    private void HandlePlayButtonOnClick()
    {
        editorActionCallback.Invoke(EditorAction.Play, gameObject);
    }

    private void HandleSkipButtonOnClick()
    {
        editorActionCallback.Invoke(EditorAction.SkipToBeginning, gameObject);
    }

    /// <summary>
    /// The check uses the popup class's static Instance rather than this bar's field, so a
    /// backing-track popup opened from anywhere blocks a second one.
    /// </summary>
    private void HandleAlignButtonOnClick()
    {
        if (BackingTrackPopup.Instance != null)
        {
            return;
        }

        OpenBackingTrackPopup(backingTrackOptionsButton.transform, backingTrackPopupOffset, ExtensionMethods.CanvasCoordinateExtensions.Direction.UP);
    }

    private void HandleBarsButtonOnClick()
    {
        if (BarsPopup.Instance != null)
        {
            return;
        }

        OpenBarsPopup(barsOptionsButton.transform, barsPopupOffset, ExtensionMethods.CanvasCoordinateExtensions.Direction.UP);
    }

    private void HandlePlaybackButtonOnClick()
    {
        if (PlaybackPopup.Instance != null)
        {
            return;
        }

        OpenPlaybackPopup(playbackOptionsButton.transform, playbackPopupOffset, ExtensionMethods.CanvasCoordinateExtensions.Direction.UP);
    }

    private void HandleGridButtonOnClick()
    {
        if (GridDivisionPopup.Instance != null)
        {
            return;
        }

        OpenGridDivisionPopup(gridOptionsButton.transform, gridPopupOffset, ExtensionMethods.CanvasCoordinateExtensions.Direction.UP);
    }

    private void HandleZoomButtonOnClick()
    {
        if (ZoomPopup.Instance != null)
        {
            return;
        }

        OpenZoomPopup(zoomButton.transform, zoomPopupOffset, ExtensionMethods.CanvasCoordinateExtensions.Direction.UP);
    }

    /// <summary>
    /// Buttons without an EditorTopBarButton are skipped silently. Deactivating only hides the
    /// highlight; its color is set only when activating.
    /// </summary>
    private void ShowButtonAsActive(Button button, bool isActive)
    {
        EditorTopBarButton topBarButton = button.GetComponent<EditorTopBarButton>();

        if (topBarButton == null)
        {
            return;
        }

        topBarButton.IsHighlighted = isActive;

        if (isActive)
        {
            topBarButton.Color = buttonHighlightActiveColor;
        }
    }

    private void ChangeButtonIconColor(Button button, Color color)
    {
        EditorTopBarButton topBarButton = button.GetComponent<EditorTopBarButton>();

        if (topBarButton == null)
        {
            return;
        }

        topBarButton.IconColor = color;
    }

    private void OnBarsPopupClosed()
    {
        ShowButtonAsActive(barsOptionsButton, false);
    }

    private void OnPlaybackPopupClosed()
    {
        ShowButtonAsActive(playbackOptionsButton, false);
    }

    private void OnBackingTrackPopupClosed()
    {
        ShowButtonAsActive(backingTrackOptionsButton, false);
    }

    /// <summary>
    /// Reads the division from the popup while it closes, so the popup must still be readable when
    /// this callback runs.
    /// </summary>
    private void OnGridPopupClosed()
    {
        ShowButtonAsActive(gridOptionsButton, false);

        if (changeGridDivisionCallback != null)
        {
            changeGridDivisionCallback(gridDivisionPopup.GridDivision);
        }
    }

    private void OnZoomPopupClosed()
    {
        ShowButtonAsActive(zoomButton, false);
    }

    /// <summary>
    /// The handlers are attached as PointerClick event triggers rather than through Button.onClick.
    /// </summary>
    private void AddEventTriggers()
    {
        backingTrackOptionsButton.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandleAlignButtonOnClick);
        barsOptionsButton.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandleBarsButtonOnClick);
        playbackOptionsButton.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandlePlaybackButtonOnClick);
        gridOptionsButton.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandleGridButtonOnClick);
        zoomButton.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandleZoomButtonOnClick);
        playButton.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandlePlayButtonOnClick);
        skipToBeginningButton.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandleSkipButtonOnClick);
    }
}
