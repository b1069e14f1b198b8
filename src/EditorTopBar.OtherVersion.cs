/*
 * Runs an editor's top toolbar. Awake wires seven buttons: play, skip, and five that open popups
 * for bars, backing track, playback, grid division and zoom, each placed at a fixed offset from
 * the pressed button. Each new popup starts from flags cached here (backing track, manual sync,
 * melody transcription, synth and click playback) and from delegates given to InjectDependencies.
 * InjectDependencies must run before any click or Open call, because those call the delegates.
 * Setters update the cache and forward the change to the last popup reference that is not null.
 * Close callbacks reset button highlights, and closing the grid popup passes the chosen division
 * back out.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditorTopBar : MonoBehaviour
{
#pragma warning disable 0649
	[SerializeField]
	private BarsPopup barsPopupPrefab = null;
	[SerializeField]
	private BackingTrackPopup backingTrackPopupPrefab = null;
	[SerializeField]
	private PlaybackPopup playbackPopupPrefab = null;
	[SerializeField]
	private GridDivisionPopup gridDivisionPopupPrefab = null;
	[SerializeField]
	private ZoomPopup zoomPopupPrefab = null;
	[SerializeField]
	private AlignAudioInfoTextControls alignAudioInfoTextControlsPrefab = null;
	[SerializeField]
	private Button playButton = null;
	[SerializeField]
	private Button skipToBeginningButton = null;
	[SerializeField]
	private Transform alignAudioInfoTextParent = null;
	[SerializeField]
	private Button backingTrackOptionsButton = null;
	[SerializeField]
	private Button barsOptionsButton = null;
	[SerializeField]
	private Button playbackOptionsButton = null;
	[SerializeField]
	private Button gridOptionsButton = null;
	[SerializeField]
	private Text gridOptionsButtonText = null;
	[SerializeField]
	private Button zoomButton = null;
	/// <summary>
	/// Icon colours for a button whose mode is off (normal) or on (highlight);
	/// buttonHighlightActiveColor tints a button's highlight background while its popup is open.
	/// </summary>
	[SerializeField]
	private Color buttonIconNormalColor;
	[SerializeField]
	private Color buttonIconHighlightColor;
	[SerializeField]
	private Color buttonHighlightActiveColor;

	/// <summary>
	/// Set to the newest popup on each open and left as is after close; the setters below forward
	/// state through them only when they are not null.
	/// </summary>
	private BackingTrackPopup backingTrackPopup;
	private BarsPopup barsPopup;
	private PlaybackPopup playbackPopup;
	private GridDivisionPopup gridDivisionPopup;
	private ZoomPopup zoomPopup;
	private AlignAudioInfoTextControls alignAudioInfoText;

	/// <summary>
	/// These flags outlive any popup, so each newly opened popup starts with the current values;
	/// Awake replays two of them.
	/// </summary>
	private bool hasBackingTrack;
	private bool isManualSyncActive;
	private bool isMelodyTranscriptionEnabled;

	/// <summary>
	/// Filled only by InjectDependencies; the click handlers and Open methods call these delegates
	/// without null checks, except changeGridDivisionCallback.
	/// </summary>
	private Canvas parentCanvas;
	private UIUtilities.EditorActionCallback editorActionCallback;
	private Func<bool> automaticControlsEnabledCallback;
	private Func<GridDivision> getGridDivisionCallback;
	private Action<GridDivision> changeGridDivisionCallback;
	private Action<float> zoomValueChangedCallback;
	private Action zoomValueChangeEndedCallback;
	private Func<float> getZoomRatioCallback;

	private bool isBarsEditModeActive;
	private bool isPartMarkersEditModeActive;
#pragma warning restore 0649

	/// <summary>
	/// Passed with the clicked button's transform and PositioningType.UP when a popup is opened
	/// from a click.
	/// </summary>
	private readonly Vector2 barsPopupOffset = new Vector2(0f, -195f);
	private readonly Vector2 backingTrackPopupOffset = new Vector2(10f, -490f);
	private readonly Vector2 playbackPopupOffset = new Vector2(-80f, -125f);
	private readonly Vector2 gridPopupOffset = new Vector2(0f, -235f);
	private readonly Vector2 zoomPopupOffset = new Vector2(-75f, -110f);

	/// <summary>
	/// Setting either edit-mode flag recolours the bars button icon and closes the bars popup; the
	/// icon stays highlighted while either mode is on.
	/// </summary>
	public bool IsInBarsEditMode
	{
		get { return isBarsEditModeActive; }
		set
		{
			isBarsEditModeActive = value;
			ToggleBarsEditMode();
		}
	}

	public bool IsInPartMarkersEditMode
	{
		get { return isPartMarkersEditModeActive; }
		set
		{
			isPartMarkersEditModeActive = value;
			TogglePartMarkersEditMode();
		}
	}

	/// <summary>
	/// Write-only: it changes only the grid button label, not the grid itself or an open grid
	/// popup.
	/// </summary>
	public GridDivision GridDivision
	{
		set { gridOptionsButtonText.text = value.GetAsText(); }
	}

	/// <summary>
	/// Cached playback toggles, copied into the playback popup each time it opens.
	/// </summary>
	public bool IsSynthPlaybackActive { get; private set; }
	public bool IsClickPlaybackActive { get; private set; }

	public void InjectDependencies(Canvas parentCanvas, UIUtilities.EditorActionCallback editorActionCallback,
		Func<bool> automaticControlsEnabledCallback, Func<GridDivision> getGridDivisionCallback, Action<GridDivision> changeGridDivisionCallback,
		Action<float> zoomValueChangedCallback, Action zoomValueChangeEndedCallback, Func<float> getZoomRatioCallback)
	{
		this.parentCanvas = parentCanvas;
		this.editorActionCallback = editorActionCallback;
		this.automaticControlsEnabledCallback = automaticControlsEnabledCallback;
		this.getGridDivisionCallback = getGridDivisionCallback;
		this.changeGridDivisionCallback = changeGridDivisionCallback;
		this.zoomValueChangedCallback = zoomValueChangedCallback;
		this.zoomValueChangeEndedCallback = zoomValueChangeEndedCallback;
		this.getZoomRatioCallback = getZoomRatioCallback;
	}

	protected void Awake()
	{
		// The triggers can be attached before InjectDependencies has run, since the handlers read
		// the delegates only when clicked.
		AddEventTriggers();

		// Update enabled state changed while object was inactive
		SetBackingTrackEnabled(hasBackingTrack);
		SetMelodyTranscriptionEnabled(isMelodyTranscriptionEnabled);
	}

	/// <summary>
	/// Swaps the play arrow and pause icon children, found by name, and hides the zoom button while
	/// playing.
	/// </summary>
	public void SetPlayState(bool isPlaying)
	{
		playButton.transform.Find("PlayArrow").gameObject.SetActive(!isPlaying);
		playButton.transform.Find("PauseIcon").gameObject.SetActive(isPlaying);
		zoomButton.gameObject.SetActive(!isPlaying);
	}

	/// <summary>
	/// changedBy names the source of the change; an open playback popup is updated only when the
	/// change did not come from it, so its own toggle is not echoed back.
	/// </summary>
	public void SetSynthPlaybackActive(bool isActive, GameObject changedBy)
	{
		IsSynthPlaybackActive = isActive;
		if (playbackPopup != null && changedBy != playbackPopup.gameObject)
		{
			playbackPopup.SetSynthPlaybackActive(isActive, true);
		}
	}

	public void SetClickPlaybackActive(bool isActive, GameObject changedBy)
	{
		IsClickPlaybackActive = isActive;
		if (playbackPopup != null && changedBy != playbackPopup.gameObject)
		{
			playbackPopup.SetClickPlaybackActive(isActive, true);
		}
	}

	/// <summary>
	/// Does nothing if no bars popup has been opened.
	/// </summary>
	public void ShowBarsNoteAndClose(string noteText)
	{
		if (barsPopup == null)
		{
			return;
		}

		barsPopup.ShowNoteAndClose(noteText);
	}


	/// <summary>
	/// The result is cast with as, so a null or mismatched instance returns before any setup or
	/// highlight. BarsFill and BarsTrim follow hasBackingTrack, the two edit actions are always
	/// enabled, and their active state mirrors the current edit modes.
	/// </summary>
	public void OpenBarsPopup(Transform parent, Vector2 offset, UIUtilities.PositioningType positioningType)
	{
		barsPopup = UIUtilities.Instantiate(barsPopupPrefab, parentCanvas, parentCanvas.transform, parent, offset, positioningType) as BarsPopup;
		if (barsPopup == null)
		{
			return;
		}

		barsPopup.SetActionCallback(editorActionCallback);
		barsPopup.SetActionEnabled(UIUtilities.EditorAction.BarsEdit, true);
		barsPopup.SetActionEnabled(UIUtilities.EditorAction.BarsFill, hasBackingTrack);
		barsPopup.SetActionEnabled(UIUtilities.EditorAction.BarsTrim, hasBackingTrack);
		barsPopup.SetActionEnabled(UIUtilities.EditorAction.PartMarkersEdit, true);
		barsPopup.SetActionActive(UIUtilities.EditorAction.BarsEdit, IsInBarsEditMode);
		barsPopup.SetActionActive(UIUtilities.EditorAction.PartMarkersEdit, IsInPartMarkersEditMode);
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

	/// <summary>
	/// The automatic-controls delegate is read once, before instantiating. For example, with it
	/// true and melody transcription off, AutoAlign and TranscribeChords are enabled but
	/// TranscribeMelody is not. The melody option is visible only for guitar or voice.
	/// </summary>
	public void OpenBackingTrackPopup(Transform parent, Vector2 offset, UIUtilities.PositioningType positioningType)
	{
		bool automaticControlsEnabled = automaticControlsEnabledCallback();
		backingTrackPopup = UIUtilities.Instantiate(backingTrackPopupPrefab, parentCanvas, parentCanvas.transform, parent, offset, positioningType) as BackingTrackPopup;
		if (backingTrackPopup == null)
		{
			return;
		}

		backingTrackPopup.SetActionCallback(editorActionCallback);
		backingTrackPopup.SetManualSyncActive(isManualSyncActive, false);
		backingTrackPopup.SetActionEnabled(UIUtilities.EditorAction.ManualAlign, hasBackingTrack);
		backingTrackPopup.SetActionEnabled(UIUtilities.EditorAction.AutoAlign, automaticControlsEnabled);
		backingTrackPopup.SetActionEnabled(UIUtilities.EditorAction.TranscribeChords, automaticControlsEnabled);
		backingTrackPopup.SetActionEnabled(UIUtilities.EditorAction.TranscribeMelody, automaticControlsEnabled && isMelodyTranscriptionEnabled);
		backingTrackPopup.SetMelodyTranscriptionVisible(ProfileManager.CurrentInstrument == Instrument.Guitar || ProfileManager.CurrentInstrument == Instrument.Voice);
		backingTrackPopup.SetOnCloseCallback(OnBackingTrackPopupClosed);
		ShowButtonAsActive(backingTrackOptionsButton, true);
	}

	public void OpenPlaybackPopup(Transform parent, Vector2 offset, UIUtilities.PositioningType positioningType)
	{
		// Opening seeds the popup with the cached toggles (false flag); later changes from
		// SetSynthPlaybackActive or SetClickPlaybackActive pass true instead.
		playbackPopup = UIUtilities.Instantiate(playbackPopupPrefab, parentCanvas, parentCanvas.transform, parent, offset, positioningType) as PlaybackPopup;
		if (playbackPopup == null)
		{
			return;
		}

		playbackPopup.SetActionCallback(editorActionCallback);
		playbackPopup.SetSynthPlaybackActive(IsSynthPlaybackActive, false);
		playbackPopup.SetClickPlaybackActive(IsClickPlaybackActive, false);
		playbackPopup.SetOnCloseCallback(OnPlaybackPopupClosed);
		ShowButtonAsActive(playbackOptionsButton, true);
	}

	/// <summary>
	/// The popup starts from the division returned by getGridDivisionCallback; OnGridPopupClosed
	/// reads back the chosen value.
	/// </summary>
	public void OpenGridDivisionPopup(Transform parent, Vector2 offset, UIUtilities.PositioningType positioningType)
	{
		gridDivisionPopup = UIUtilities.Instantiate(gridDivisionPopupPrefab, parentCanvas, parentCanvas.transform, parent, offset, positioningType) as GridDivisionPopup;
		if (gridDivisionPopup == null)
		{
			return;
		}

		gridDivisionPopup.GridDivision = getGridDivisionCallback();
		gridDivisionPopup.SetOnCloseCallback(OnGridPopupClosed);
		ShowButtonAsActive(gridOptionsButton, true);
	}

	/// <summary>
	/// The zoom ratio is sampled once when the popup opens; later changes go straight to the
	/// injected callbacks.
	/// </summary>
	public void OpenZoomPopup(Transform parent, Vector2 offset, UIUtilities.PositioningType positioningType)
	{
		zoomPopup = UIUtilities.Instantiate(zoomPopupPrefab, parentCanvas, parentCanvas.transform, parent, offset, positioningType) as ZoomPopup;
		if (zoomPopup == null)
		{
			return;
		}

		zoomPopup.InjectDependencies(zoomValueChangedCallback, zoomValueChangeEndedCallback, getZoomRatioCallback());
		zoomPopup.SetActionCallback(editorActionCallback);
		zoomPopup.SetOnCloseCallback(OnZoomPopupClosed);
		ShowButtonAsActive(zoomButton, true);
	}

	/// <summary>
	/// Showing creates a new copy of the info text controls under its parent, with a fixed position
	/// and a punch-scale tween, and tints the backing-track icon. Hiding deactivates the parent,
	/// destroys the copy and restores the icon colour. Either way the manual sync flag is then
	/// stored and pushed on.
	/// </summary>
	public void ShowManualAlignControls(bool isActive)
	{
		if (isActive)
		{
			// Set up moved by text controls
			alignAudioInfoText = Instantiate(alignAudioInfoTextControlsPrefab);
			alignAudioInfoText.name = alignAudioInfoTextControlsPrefab.name;
			alignAudioInfoTextParent.gameObject.SetActive(true);
			alignAudioInfoText.transform.SetParent(alignAudioInfoTextParent);
			alignAudioInfoText.GetComponent<RectTransform>().anchoredPosition = new Vector2(10f, 30f);
			// SetParent with one argument keeps the world transform, which can change the local
			// scale, so the scale is reset afterwards.
			alignAudioInfoText.transform.localScale = Vector3.one;
			alignAudioInfoText.transform.DOPunchScale(new Vector3(0.1f, 0.2f, 0f), WaveformVisualizer.HighlightTweenTime, 10, 1f);

			ChangeButtonIconColor(backingTrackOptionsButton, buttonIconHighlightColor);
		}
		else
		{
			alignAudioInfoTextParent.gameObject.SetActive(false);

			// Destroy moved by text controls
			if (alignAudioInfoText != null)
			{
				Destroy(alignAudioInfoText.gameObject);
				alignAudioInfoText = null;
			}

			ChangeButtonIconColor(backingTrackOptionsButton, buttonIconNormalColor);
		}

		SetManualSyncActive(isActive);
	}

	/// <summary>
	/// Same check as TogglePartMarkersEditMode, because the bars button shows either mode.
	/// </summary>
	public void ToggleBarsEditMode()
	{
		if (isBarsEditModeActive || isPartMarkersEditModeActive)
		{
			ChangeButtonIconColor(barsOptionsButton, buttonIconHighlightColor);
		}
		else
		{
			ChangeButtonIconColor(barsOptionsButton, buttonIconNormalColor);
		}

		// Closing forces the popup to reopen with the new active states.
		CloseBarsPopup();
	}

	public void TogglePartMarkersEditMode()
	{
		if (isPartMarkersEditModeActive || isBarsEditModeActive)
		{
			ChangeButtonIconColor(barsOptionsButton, buttonIconHighlightColor);
		}
		else
		{
			ChangeButtonIconColor(barsOptionsButton, buttonIconNormalColor);
		}

		CloseBarsPopup();
	}

	/// <summary>
	/// Cached so that a later OpenBackingTrackPopup starts with the same state.
	/// </summary>
	public void SetManualSyncActive(bool isActive)
	{
		isManualSyncActive = isActive;
		if (backingTrackPopup != null)
		{
			backingTrackPopup.SetManualSyncActive(isActive, true);
		}
	}

	/// <summary>
	/// Updates EditBackingTrack on an open backing-track popup and fill/trim on the bars popup;
	/// ManualAlign is set from hasBackingTrack only when the backing-track popup opens.
	/// </summary>
	public void SetBackingTrackEnabled(bool isEnabled)
	{
		hasBackingTrack = isEnabled;
		if (backingTrackPopup != null)
		{
			backingTrackPopup.SetActionEnabled(UIUtilities.EditorAction.EditBackingTrack, isEnabled);
		}
		if (barsPopup != null)
		{
			barsPopup.SetActionEnabled(UIUtilities.EditorAction.BarsFill, isEnabled);
			barsPopup.SetActionEnabled(UIUtilities.EditorAction.BarsTrim, isEnabled);
		}
	}

	/// <summary>
	/// Also replayed from Awake; an open popup gets only this flag, without re-checking the
	/// automatic-controls delegate.
	/// </summary>
	public void SetMelodyTranscriptionEnabled(bool isEnabled)
	{
		isMelodyTranscriptionEnabled = isEnabled;
		if (backingTrackPopup != null)
		{
			backingTrackPopup.SetActionEnabled(UIUtilities.EditorAction.TranscribeMelody, isEnabled);
		}
	}

	/// <summary>
	/// A value turns on the move-amount mode and shows it, null turns that mode off; the call is
	/// ignored while no info text controls exist.
	/// </summary>
	public void SetAudioInfoTextMoveAmount(TimeSpan? audioMoveAmount)
	{
		if (alignAudioInfoText == null)
		{
			return;
		}

		if (audioMoveAmount.HasValue)
		{
			alignAudioInfoText.ShowAlignAudioInfoTextMode(true);
			alignAudioInfoText.AudioMoveAmount = audioMoveAmount.Value;
		}
		else
		{
			alignAudioInfoText.ShowAlignAudioInfoTextMode(false);
		}
	}

	private void HandlePlayButtonOnClick()
	{
		editorActionCallback(UIUtilities.EditorAction.Play, gameObject);
	}

	private void HandleSkipButtonOnClick()
	{
		editorActionCallback(UIUtilities.EditorAction.SkipToBeginning, gameObject);
	}

	private void HandleAlignButtonOnClick()
	{
		// A non-null static Instance blocks a second popup of this kind.
		if (BackingTrackPopup.Instance != null)
		{
			return;
		}

		OpenBackingTrackPopup(backingTrackOptionsButton.transform, backingTrackPopupOffset, UIUtilities.PositioningType.UP);
	}

	private void HandleBarsButtonOnClick()
	{
		if (BarsPopup.Instance != null)
		{
			return;
		}

		OpenBarsPopup(barsOptionsButton.transform, barsPopupOffset, UIUtilities.PositioningType.UP);
	}

	private void HandlePlaybackButtonOnClick()
	{
		if (PlaybackPopup.Instance != null)
		{
			return;
		}

		OpenPlaybackPopup(playbackOptionsButton.transform, playbackPopupOffset, UIUtilities.PositioningType.UP);
	}

	private void HandleGridButtonOnClick()
	{
		if (GridDivisionPopup.Instance != null)
		{
			return;
		}

		OpenGridDivisionPopup(gridOptionsButton.transform, gridPopupOffset, UIUtilities.PositioningType.UP);
	}

	/// <summary>
	/// Guards on the local zoomPopup field instead of a static Instance, so another popup opens
	/// only when that field reads null.
	/// </summary>
	private void HandleZoomButtonOnClick()
	{
		if (zoomPopup != null)
		{
			return;
		}

		OpenZoomPopup(zoomButton.transform, zoomPopupOffset, UIUtilities.PositioningType.UP);
	}

	/// <summary>
	/// Buttons without an EditorTopBarButton are skipped. Deactivating only hides the highlight,
	/// and the colour is applied only when activating.
	/// </summary>
	private void ShowButtonAsActive(Button buttonToHighlight, bool active)
	{
		var topBarButton = buttonToHighlight.GetComponent<EditorTopBarButton>();
		if (topBarButton == null)
		{
			return;
		}

		topBarButton.IsHighlighted = active;
		if (active)
		{
			topBarButton.Color = buttonHighlightActiveColor;
		}
	}

	private void ChangeButtonIconColor(Button buttonToChange, Color color)
	{
		var topBarButton = buttonToChange.GetComponent<EditorTopBarButton>();
		if (topBarButton == null)
		{
			return;
		}

		topBarButton.IconColor = color;
	}

	/// <summary>
	/// The bars button stays highlighted after close while either edit mode is on.
	/// </summary>
	private void OnBarsPopupClosed()
	{
		bool isActive = IsInBarsEditMode || IsInPartMarkersEditMode;
		ShowButtonAsActive(barsOptionsButton, isActive);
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
	/// Reads the division from the popup being closed and passes it out on every close, even when
	/// it is unchanged.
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
	/// Handlers are attached as pointer-click event triggers on each button's GameObject.
	/// </summary>
	private void AddEventTriggers()
	{
		UIUtilities.AttachEventTriggerCallback(backingTrackOptionsButton.gameObject, EventTriggerType.PointerClick, HandleAlignButtonOnClick);
		UIUtilities.AttachEventTriggerCallback(barsOptionsButton.gameObject, EventTriggerType.PointerClick, HandleBarsButtonOnClick);
		UIUtilities.AttachEventTriggerCallback(playbackOptionsButton.gameObject, EventTriggerType.PointerClick, HandlePlaybackButtonOnClick);
		UIUtilities.AttachEventTriggerCallback(gridOptionsButton.gameObject, EventTriggerType.PointerClick, HandleGridButtonOnClick);
		UIUtilities.AttachEventTriggerCallback(zoomButton.gameObject, EventTriggerType.PointerClick, HandleZoomButtonOnClick);
		UIUtilities.AttachEventTriggerCallback(playButton.gameObject, EventTriggerType.PointerClick, HandlePlayButtonOnClick);
		UIUtilities.AttachEventTriggerCallback(skipToBeginningButton.gameObject, EventTriggerType.PointerClick, HandleSkipButtonOnClick);
	}
}
