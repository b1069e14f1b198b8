/*
 * Runs the song editor screen as a lazily created singleton that pairs its own UI canvas with a
 * separate tab canvas, owns the ExerciseAudioTrack used for playback and a TabSynth that plays
 * notes and metronome clicks alongside it. Songs enter through ShowSong, which stores the
 * Performance and backing track, requests audio analysis data and shows both canvases. Edits on
 * the tab canvas flow back into ScoreData through RefreshScoreDependentData, which rebuilds the
 * score, timing model, playback range, timeline markers and synth positions; edit events batch
 * this behind a short delay. Alignment and transcription run as SongAnalysisFlow observables off
 * the main thread behind a waiting screen, and their results replace the tab and ScoreData on the
 * main thread. Backing track reloads, sync point moves and the tempo and time signature popups all
 * finish by re-aligning the score and redrawing the waveform.
 */
using UnityEngine;
using MusicScore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using RectTransformExtensions = Privaren.RectTransformExtensions;
using Privaren.Analysis;
using Privaren;
using UniRx;

public class EditorUICanvas : MonoBehaviour
{
	/// <summary>
	/// Assigned only by the Instance getter right after it instantiates the tab canvas prefab.
	/// Start, Update and nearly every handler dereference it, so the editor is meant to be created
	/// through Instance.
	/// </summary>
	private TabEditorCanvas tabEditorCanvas;
	/// <summary>
	/// Built in Start from the current tab's instrument and string count, and disposed in
	/// OnDestroy. StopPlayback always calls Mute on it, and Update feeds it playback ticks.
	/// </summary>
	private TabSynth tabSynth;

	/// <summary>
	/// Awake subscribes to this static manager without a null check, so it must be assigned before
	/// any editor canvas awakes.
	/// </summary>
	public static IncomingMissionsManager notificationsManager;

	[SerializeField] TempoPopup tempoPopupPrefab;
	[SerializeField] TimeSignaturePopup timeSignaturePopupPrefab;
	[SerializeField] EditorErrorPopup errorPopupPrefab;
	[SerializeField] SongTimeline timelinePrefab;
	[SerializeField] GameObject leftGradient;
	[SerializeField] GameObject rightGradient;
	[SerializeField] Button backingTrackHelperButton;
	[SerializeField] private GameObject helperRootObject = null;
	[SerializeField] Transform errorPopupPosition;
	[SerializeField] StatusTextBox statusTextBoxPrefab;

	public Button BackToGameModeButton;
	public Button SaveSongButton;

	[SerializeField] private EditorTopBar topBar;

	PinchRecognizer pinchRecognizer;
	OneFingerRotationRecognizer oneFingerRotationRecognizer;
	TempoPopup tempoPopup;
	TimeSignaturePopup timeSignaturePopup;
	EditorErrorPopup errorPopup;
	SongTimeline songTimeline;
	StatusTextBox statusTextBox;
	UnityEngine.EventSystems.EventSystem currentUIEventSystem;
	/// <summary>
	/// True only while an instance exists and its Canvas component is enabled, which
	/// ShowEditor(bool) switches together with the tab canvas.
	/// </summary>
	public static bool IsOpen
	{
		get
		{
			return (instance != null) && instance.GetComponent<Canvas>().enabled;
		}
	}
	public static bool HasSongData
	{
		get
		{
			return instance != null && instance.ScoreData.OriginalSong != null;
		}
	}

	/// <summary>
	/// Reassigned by LoadSong, by SyncScoreFromTabCanvas (through WithScore) and by
	/// RenderAnalysisResults. Code that needs the current score should read this property again
	/// rather than keep an older reference.
	/// </summary>
	public Performance ScoreData { get; private set; }

	/// <summary>
	/// Delay in seconds that DoDelayedEventExport waits before one RefreshScoreDependentData pass;
	/// scoreExportPending stays true during that wait so repeated edits collapse into one pass.
	/// </summary>
	const float scoreExportDelay = 0.2f;
	bool scoreExportPending = false;
	bool isManualAlignEnabled = false;
	/// <summary>
	/// Set from each analysis result. Saving passes "greater than zero" to PrepareForCreationExport
	/// as the flag that the exercise contains transcribed events.
	/// </summary>
	private int transcribedEventCount = 0;
	/// <summary>
	/// Raised when a backing track load asks for a transcription mode. It is consumed by the
	/// Completed branch in UpdateAudioAnalysisData and cleared on analysis error or cancel.
	/// </summary>
	private bool isTranscriptionPending = false;
	/// <summary>
	/// Mirrors the IgnoreOpenPopup argument of the last backing track load. While true, a failed
	/// load, a too-long track or a cancelled analysis closes the whole editor.
	/// </summary>
	private bool isInSongImportMode = false;
	/// <summary>
	/// Holds the auto-align subscription while it runs; ExitEditorButtonPressed refuses to exit
	/// while it is non-null, and ExitEditor disposes it, which ends the running alignment.
	/// </summary>
	private IDisposable analysisProcessSubscription = null;

	private static EditorUICanvas instance;
	/// <summary>
	/// Lazily builds the editor from two prefabs under the object tagged MainMenuSceneRoot. For an
	/// active prefab, Unity runs Awake during Instantiate, so Awake has already stored instance
	/// before GetComponent returns it here. Start runs later, so tabEditorCanvas is assigned in
	/// time for Start to use it.
	/// </summary>
	public static EditorUICanvas Instance
	{
		get
		{
			if (instance == null)
			{
				Transform parent = GameObject.FindGameObjectWithTag("MainMenuSceneRoot").transform;
				GameObject go = GameObject.Instantiate(PrefabLinks.Instance.editorUIPrefab) as GameObject;
				go.transform.SetParent(parent);
				go.name = PrefabLinks.Instance.editorUIPrefab.name;
				instance = go.GetComponent<EditorUICanvas>();

				GameObject tabGo = GameObject.Instantiate(PrefabLinks.Instance.tabCanvasPrefab) as GameObject;
				tabGo.transform.SetParent(parent);
				tabGo.name = PrefabLinks.Instance.tabCanvasPrefab.name;
				instance.tabEditorCanvas = tabGo.GetComponent<TabEditorCanvas>();
			}
			return instance;
		}
	}

	/// <summary>
	/// Unwraps the reference-counted backing track; null when none is loaded. FillMeasures and
	/// TrimMeasures read Duration from it directly, so they need a loaded track.
	/// </summary>
	private AudioTrack BackingTrack
	{
		get
		{
			ReferenceCounted<AudioTrack> audioTrack = loadedBackingTrack;
			return audioTrack != null ? audioTrack.Target : null;
		}
	}
	public AudioAnalysisData AudioAnalysisData { get; private set; }

	/// <summary>
	/// Playback component added in Awake; every play, pause and seek in the editor goes through it,
	/// and its PlaybackStateChanged event drives the play and stop UI.
	/// </summary>
	ExerciseAudioTrack audioTrack;
	/// <summary>
	/// Starts as a zero-length range and is reset by UpdatePlaybackRange to run from zero to the
	/// tab length; it becomes the loop bounds when playback starts and feeds the timeline markers.
	/// </summary>
	TimeRange exerciseRange;
	/// <summary>
	/// Shared reference to the backing track; ReferenceCounted.Assign swaps it, and video tracks
	/// are released through SafeDispose when the editor exits or another track is loaded.
	/// </summary>
	ReferenceCounted<AudioTrack> loadedBackingTrack;
	SongAnalysisFlow.TranscriptionMode exerciseTranscriptionMode = SongAnalysisFlow.TranscriptionMode.Undefined;

	/// <summary>
	/// Created on the first transition to playing, and only for a SongVideoAudioTrack; disposed on
	/// destroy, on exit and when a new backing track starts loading.
	/// </summary>
	private IYoutubeGUIPositioner ytGuiPositioner;

	/// <summary>
	/// Does nothing when no instance exists. ShowEditor calls it so that the keyboard listener is
	/// added when the editor shows and removed when it hides.
	/// </summary>
	public static void SetKeyboardInputEnabled(bool enabled)
	{
		if (instance != null)
		{
			instance.SetKeyboardInput(enabled);
		}
	}

	/// <summary>
	/// Only the first instance claims the static slot. The exercise range starts empty, the
	/// playback component is created with muffling off, button and static edit event handlers are
	/// attached, and song analysis notifications are filtered and subscribed for the lifetime of
	/// this GameObject.
	/// </summary>
	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}

		exerciseRange = TimeRange.FromStartAndEnd(TimeSpan.Zero, TimeSpan.Zero);
		audioTrack = gameObject.AddComponent<ExerciseAudioTrack>();
		audioTrack.MufflingEnabled = false;
		AddEventTriggers();

		// OfType keeps only notifications carrying MissionSongAnalysisNotificationData; AddTo
		// disposes the subscription when this GameObject is destroyed.
		notificationsManager.IncomingNotifications.OfType<Notification, IncomingNotification<MissionSongAnalysisNotificationData>>()
		                    .Subscribe(OnIncomingNotification)
		                    .AddTo(this);
	}

	[SerializeField] EditorKeyboardControls keyboardControls;

	/// <summary>
	/// The order matters: the top bar gets its callbacks first, the tab canvas receives its initial
	/// tab before the grid division and timeline are set, and the TabSynth is built last from the
	/// tab that is now current.
	/// </summary>
	void Start()
	{
		topBar.InjectDependencies(gameObject.GetComponent<Canvas>(),
		                          HandleEditorAction,
		                          AreAutomaticControlsActive,
		                          () => tabEditorCanvas.GridDivision,
		                          SetGridDivision,
		                          tabEditorCanvas.ZoomWithSliderAndRedrawNotationObject,
		                          tabEditorCanvas.ZoomWithSliderAndRedrawNotationObjectEnded,
		                          tabEditorCanvas.GetZoomRatio);

		tabEditorCanvas.PopupParentRectTransform = gameObject.GetComponent<RectTransform>();
		TabCameraPositioner.ScrollChanged += HandleScrollChange;

		// Converts the exercise part of ScoreData when a song was loaded before Start; otherwise a
		// default empty tab for the current instrument is used.
		tabEditorCanvas.InitializeMusicScoreTab(InitializeMusicScoreTab());
		SetGridDivision(new GridDivision(1, 4));
		SetSaveSongButtonText();
		CreateTimeline();

		// Keeps the timeline hidden for half a second after start, then shows it and, on mobile
		// only, registers the pinch recognizer. OnDestroy removes that recognizer on mobile.
		this.ExecuteWithDelay(0.5f, () => {
			songTimeline.gameObject.SetActive(true);
			if (PlatformDefines.Mobile)
			{
				pinchRecognizer = new PinchRecognizer();
				TouchKit.addGestureRecognizer( pinchRecognizer );
				pinchRecognizer.gestureRecognizedEvent += HandleOnPinch;
				pinchRecognizer.gestureCompleteEvent += HandleOnPinchEnd;
			}
		});

		// Editor top bar buttons
		topBar.IsInBarsEditMode = false;
		topBar.IsInPartMarkersEditMode = false;

		// Turning synth playback on before the TabSynth is built makes
		// topBar.IsSynthPlaybackActive report true when it is passed to the TabSynth constructor
		// below.
		topBar.SetSynthPlaybackActive(true, gameObject);

		audioTrack.PlaybackStateChanged += HandlePlaybackStateChange;

		MusicScoreTab musicScoreTab = tabEditorCanvas.GetCurrentMusicScoreTab();
		// The synth's voice count comes from the number of open strings in the tuning, so a
		// six-string tuning gives six.
		tabSynth = new TabSynth(TabSynth.MidiInstrumentForScore(musicScoreTab.MidiInstrument),
		                        musicScoreTab.Tuning.OpenStringMidiNotes.Length,
		                        topBar.IsSynthPlaybackActive,
		                        topBar.IsClickPlaybackActive);
	}

	/// <summary>
	/// While playing, each frame hands the current audio position and speed to the synth and
	/// scrolls the tab so the playback marker follows the audio.
	/// </summary>
	void Update()
	{
		if (IsPlaying())
		{
			TimeSpan currentPlaybackPosition = audioTrack.CurrentPlaybackPosition;
			tabSynth.WriteTick(currentPlaybackPosition, audioTrack.PlaybackSpeed);
			tabEditorCanvas.ScrollAndMovePlaybackMarker( currentPlaybackPosition );
		}
	}

	/// <summary>
	/// Releases the video GUI positioner and synth, detaches button and static event handlers,
	/// drops the mobile pinch recognizer, hides the editor so the other menu cameras come back, and
	/// unhooks the scroll and playback state handlers.
	/// </summary>
	void OnDestroy()
	{
		Disposable.SafeDispose(ref ytGuiPositioner);
		Disposable.SafeDispose(ref tabSynth);
		RemoveEventTriggers();
		if (PlatformDefines.Mobile)
		{
			TouchKit.removeGestureRecognizer( pinchRecognizer );
		}

		HideEditor();
		TabCameraPositioner.ScrollChanged -= HandleScrollChange;
		audioTrack.PlaybackStateChanged -= HandlePlaybackStateChange;
	}

	/// <summary>
	/// Reacts only to notifications of type "youtube" whose external id equals the id parsed from
	/// the current song's audio URL; notifications for other songs are ignored. Success reloads
	/// analysis data through UpdateAudioAnalysisData; failure closes the status box, stops the
	/// waiting screen and shows an error.
	/// </summary>
	void OnExtractedAudioDataReadyNotification(MissionSongAnalysisNotificationData missionSongAnalysisNotificationData)
	{
		if (missionSongAnalysisNotificationData == null)
		{
			Debug.LogWarning("Got null ExtractedAudioDataNotificationData notification");
			return;
		}

		YLog.UnityLogger(YLog.Level.DEBUG, "OnExtractedAudioDataReadyNotification: type = " + missionSongAnalysisNotificationData.Type +
				", external id = " + missionSongAnalysisNotificationData.ExternalId + ", successful " +
				missionSongAnalysisNotificationData.IsSuccessful);

		if (missionSongAnalysisNotificationData.Type != "youtube")
			return;

		string audioUrlId = missionSongAnalysisNotificationData.ExternalId;
		string currentEditedSongAudioUrlId = UrlExtensions.GetYoutubeId(ScoreData.OriginalSong.SongAudioLink.AudioURL);
		if (currentEditedSongAudioUrlId == audioUrlId)
		{
			if (missionSongAnalysisNotificationData.IsSuccessful)
			{
				YLog.UnityLogger(YLog.Level.DEBUG, "Start updating notified analysis data for id " + audioUrlId);
				UpdateAudioAnalysisData();
			}
			else
			{
				CloseStatusTextBox();
				GenericWaitingScreen.StopWaiting(gameObject);
				GenericErrorPopup.Show("Failed to process video. Some SongCreator features are not available.", null);
			}
		}
	}

	/// <summary>
	/// Destroys the tab canvas and the editor object. Once the destroy takes effect, Unity's
	/// overloaded equality makes the static instance compare equal to null, so the next Instance
	/// access builds fresh canvases.
	/// </summary>
	static void DestroyEditorUIsIfExist()
	{
		if (instance != null)
		{
			if (instance.tabEditorCanvas != null)
				Destroy (instance.tabEditorCanvas.gameObject);
			Destroy(instance.gameObject);
		}
	}

	/// <summary>
	/// Entry point for opening a song. On a freshly created instance, LoadSong sets ScoreData
	/// before Start runs, so Start builds the initial tab from this score.
	/// </summary>
	static public void ShowSong(Performance score, ReferenceCounted<AudioTrack> audioTrack, bool createPartsAutomatically = false)
	{
		Instance.LoadSong(score, audioTrack, createPartsAutomatically);
		Instance.ShowEditor();
	}

	/// <summary>
	/// Stores the score and prepares its note ordering, takes a counted reference to the backing
	/// track, and updates the top bar. Melody transcription is enabled only for a
	/// SongVideoAudioTrack, and the helper button is shown only when no playable backing track is
	/// present. Analysis data is then requested, and part creation optionally starts on the next
	/// frame.
	/// </summary>
	void LoadSong(Performance score, ReferenceCounted<AudioTrack> audioTrack, bool createPartsAutomatically = false)
	{
		ScoreData = score;
		ScoreData.PrepareNoteEventOrdering();
		ReferenceCounted.Assign(ref loadedBackingTrack, audioTrack);

		topBar.SetBackingTrackEnabled(IsBackingTrackPresent());
		topBar.SetMelodyTranscriptionEnabled(audioTrack != null && audioTrack.Target is SongVideoAudioTrack);
		backingTrackHelperButton.gameObject.SetActive( ! IsBackingTrackPresent() );

		UpdateAudioAnalysisData ();

		if (createPartsAutomatically)
		{
			StartCoroutine(CreatePartsAutomatically());
		}
	}

	/// <summary>
	/// Waits one frame so that Start on a newly built instance has given the tab canvas its tab
	/// before parts are created from it.
	/// </summary>
	private IEnumerator CreatePartsAutomatically()
	{
		yield return null;
		SongAnalysisFlow.CreateParts(tabEditorCanvas.GetCurrentMusicScoreTab()).Subscribe(RenderAfterPartCreation);
	}
		
	// Update the UI after a part is automatically generated
	void RenderAfterPartCreation(SongAnalysisFlow.Result sessionResult)
	{
		tabEditorCanvas.InitializeMusicScoreTab(sessionResult.MusicScoreTab);
		tabEditorCanvas.ReDraw();
	}

	void ShowEditor()
	{
		ShowEditor(true);
	}

	void HideEditor()
	{
		ShowEditor(false);
	}

	/// <summary>
	/// Switches both canvases and the keyboard listener together, and turns the other menu camera
	/// on exactly when the editor is hidden. Showing pushes a dummy menu page with its back button
	/// disabled; hiding pops it again. Fret splitting and a redraw happen on both show and hide.
	/// </summary>
	void ShowEditor(bool show)
	{
		GetComponent<Canvas>().enabled = show;
		SetKeyboardInputEnabled(show);

		if (tabEditorCanvas != null){
			tabEditorCanvas.GetComponent<Canvas>().enabled = show;
			tabEditorCanvas.SplitNonChordTabEventsWithMultipleFrets();
			tabEditorCanvas.ReDraw();
		}

		bool hideOtherUI = (!show);
		PrivarenMenuManager.EnableNGUICamera(hideOtherUI);
		PrivarenMenuManager.EnableNGUICameraComponent(hideOtherUI);

		if (show)
		{
			DummyMenuPage.Show();
			MenuPage<DummyMenuPage>.Instance.SupportsBackButton = false;
		}
		else
		{
			DummyMenuPage.Hide();
		}
	}


	void SetKeyboardInput(bool enabled)
	{
		if (enabled)
		{
			keyboardControls.KeyboardEvent.AddListener(OnKeyboardEvent);
		}
		else
		{
			keyboardControls.KeyboardEvent.RemoveListener(OnKeyboardEvent);
		}
	}


	/// <summary>
	/// Keyboard shortcuts only toggle pause and jump to the start; every other action is ignored
	/// here.
	/// </summary>
	void OnKeyboardEvent(EditorActions editorAction)
	{
		switch (editorAction)
		{
		case EditorActions.TogglePause:
			TogglePause();
			break;
		case EditorActions.SkipToBeginning:
			SkipToBeginning();
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Playback stops even when the exit is then refused. Exit is blocked while auto-align runs or
	/// the waiting screen is in the menu stack; otherwise a confirmation appears, and choice 0
	/// ("Yes") exits.
	/// </summary>
	public void ExitEditorButtonPressed()
	{
		if (audioTrack.PlaybackState == PlaybackState.Playing)
		{
			StopPlayback();
		}

		if(analysisProcessSubscription != null || SingletonBehaviour<MenuManager>.Instance.IsInStack<GenericWaitingScreen>(MenuPage<GenericWaitingScreen>.Instance))
			return;

		GenericChoicePopup.Show("Are you sure you want to exit?", "Any unsaved changes will be lost.", new string[] { "Yes", "No" }, (chosenIndex) =>
		{
			if (chosenIndex == 0)
			{
				ExitEditor();
			}
		}, false);
	}

	/// <summary>
	/// Cancels a running alignment and force-closes the waiting screen before tearing down. A video
	/// backing track is released together with the player and the cached audio; other track types
	/// keep their counted reference. The editor is then hidden and both canvases are destroyed.
	/// </summary>
	public void ExitEditor()
	{
		Disposable.SafeDispose(ref analysisProcessSubscription);
		GenericWaitingScreen.ForceStopWaiting();
		Disposable.SafeDispose(ref ytGuiPositioner);

		if (loadedBackingTrack != null && loadedBackingTrack.Target is SongVideoAudioTrack)
		{
			Disposable.SafeDispose(ref loadedBackingTrack);
			audioTrack.ClearAllAudioData();
			AudioTrackLoader.UnloadYouTubePlayerIfExists();
		}

		RemoveEventTriggers();
		HideEditor();
		DestroyEditorUIsIfExist();
	}

	/// <summary>
	/// Reads the tab through the static TabEditorCanvas.Instance rather than the field; two or more
	/// tempo changes count as multiple.
	/// </summary>
	public bool HasMultipleTemposInTab()
	{
		MusicScoreTab currentTab = TabEditorCanvas.Instance.GetCurrentMusicScoreTab();
		return currentTab.TempoChanges.Count > 1;
	}

	/// <summary>
	/// Ignored while a popup or the waiting screen is up, so keyboard presses cannot start playback
	/// underneath them.
	/// </summary>
	public void TogglePause()
	{
		if (IsPopupOpen())
		{
			return;
		}

		if (IsPlaying())
		{
			StopPlayback();
		}
		else
		{
			StartPlayback();
		}
	}


	/// <summary>
	/// Seeks the audio to zero and asks the tab canvas to scroll back to its start.
	/// </summary>
	void SkipToBeginning()
	{
		SetPlaybackPositionToTime(TimeSpan.Zero);
		tabEditorCanvas.SkipToBeginning();
	}

	/// <summary>
	/// Central dispatcher for top bar buttons; it is also handed to the bars and part marker edit
	/// modes. Actions that change bars, alignment, backing track or transcription stop playback
	/// first. The three toggleable modes switch the other two off before flipping their own state,
	/// so at most one of them is active at a time.
	/// </summary>
	void HandleEditorAction(EditorActions editorAction, GameObject triggeredButton)
	{
		switch (editorAction)
		{
		case EditorActions.BarsEdit:
			DeactivateOtherToggleableEditModes(EditorActions.BarsEdit);
			SetBarsEditModeActive(!topBar.IsInBarsEditMode);
			break;
		case EditorActions.PartMarkersEdit:
			DeactivateOtherToggleableEditModes(EditorActions.PartMarkersEdit);
			SetPartMarkersEditModeActive(!topBar.IsInPartMarkersEditMode);
			break;
		case EditorActions.BarsFill:
			FillMeasures();
			break;
		case EditorActions.BarsTrim:
			TrimMeasures();
			break;
		case EditorActions.BarsInsert:
			StopPlayback();
			tabEditorCanvas.InsertBar();
			break;
		case EditorActions.BarsRemove:
			StopPlayback();
			tabEditorCanvas.RemoveSelectedMeasures();
			break;
		case EditorActions.ManualAlign:
			StopPlayback();
			DeactivateOtherToggleableEditModes(EditorActions.ManualAlign);
			SetManualAlignActive(!isManualAlignEnabled);
			break;
		case EditorActions.AutoAlign:
			HandleAutoAlignAction();
			break;
		case EditorActions.EditBackingTrack:
			StopPlayback();
			// With an existing audio link, the backing track page opens with the current URL
			// filled in; otherwise it opens empty.
			if (ScoreData.OriginalSong.SongAudioLink!=null)
			{
				BackingTrackMenuPage.Show (ScoreData.OriginalSong.SongAudioLink.AudioURL, SongAnalysisFlow.TranscriptionMode.Undefined, true);
			}
			else
			{
				SimpleMenuPage<BackingTrackMenuPage>.Show ();
			}
			break;
		case EditorActions.SynthPlaybackOn:
			ToggleSynthPlayback(true, triggeredButton);
			break;
		case EditorActions.SynthPlaybackOff:
			ToggleSynthPlayback(false, triggeredButton);
			break;
		case EditorActions.ClickPlaybackOn:
			ToggleClickPlayback(true, triggeredButton);
			break;
		case EditorActions.ClickPlaybackOff:
			ToggleClickPlayback(false, triggeredButton);
			break;
		case EditorActions.Play:
			HandlePlayButtonOnClick();
			break;
		case EditorActions.SkipToBeginning:
			SkipToBeginning();
			break;
		case EditorActions.TranscribeChords:
			HandleTranscribeChords();
			break;
		case EditorActions.TranscribeMelody:
			StopPlayback();
			// The third transcription option is Melody for every instrument except ukulele, which
			// gets Undefined in that position.
			if (ProfileManager.CurrentInstrument != Instrument.Ukulele)
			{
				TranscriptionLevelMenuPage.Show(StartCreatingExerciseFromEstimates, SongAnalysisFlow.TranscriptionMode.ChordBasedMelody,
				                                SongAnalysisFlow.TranscriptionMode.TransposedBass, SongAnalysisFlow.TranscriptionMode.Melody);
			}
			else
			{
				TranscriptionLevelMenuPage.Show(StartCreatingExerciseFromEstimates, SongAnalysisFlow.TranscriptionMode.ChordBasedMelody,
				                                SongAnalysisFlow.TranscriptionMode.TransposedBass, SongAnalysisFlow.TranscriptionMode.Undefined);
			}
			break;
		default:
			break;
		}
	}



	/// <summary>
	/// Keeps the tab canvas grid and the top bar's division value the same; the grid lines are
	/// rebuilt immediately.
	/// </summary>
	void SetGridDivision(GridDivision gridDivision)
	{
		tabEditorCanvas.GridDivision = gridDivision;
		tabEditorCanvas.UpdateGrid();

		topBar.GridDivision = gridDivision;
	}

	/// <summary>
	/// Forwards the gesture's rotation delta to the open tempo popup's dial; the recognizer is
	/// registered only while that popup is open.
	/// </summary>
	void HandleOnOneFingerRotate(OneFingerRotationRecognizer gestureRecognizer)
	{
		tempoPopup.RotateDial(gestureRecognizer.deltaRotation, SetUITempoInBpm);
	}

	/// <summary>
	/// The current EventSystem is cached and disabled during a pinch so UI elements do not also
	/// react to the touches; HandleOnPinchEnd re-enables it. Unfinished note edits are cancelled,
	/// and zoom is applied only while playback is stopped.
	/// </summary>
	void HandleOnPinch(PinchRecognizer gestureRecognizer)
	{
		if (currentUIEventSystem == null)
		{
			currentUIEventSystem = UnityEngine.EventSystems.EventSystem.current;
		}

		currentUIEventSystem.enabled = false;
		tabEditorCanvas.CancelUnfinishedNewNotesAndEdits();

		if (!IsPlaying())
		{
			tabEditorCanvas.ZoomAndRedrawNotationObjects(gestureRecognizer.deltaScale, gestureRecognizer.centroid());
		}
	}

	/// <summary>
	/// Re-enables the EventSystem cached at pinch start and clears the cache, so the next pinch
	/// caches EventSystem.current again.
	/// </summary>
	void HandleOnPinchEnd(PinchRecognizer gestureRecognizer)
	{
		if (currentUIEventSystem != null)
		{
			currentUIEventSystem.enabled = true;
		}
		currentUIEventSystem = null;

		if (!IsPlaying())
		{
			tabEditorCanvas.HandleZoomingEnded();
		}
	}

	/// <summary>
	/// Same toggle as TogglePause but without the open-popup check, since it is reached from the
	/// play button itself.
	/// </summary>
	void HandlePlayButtonOnClick()
	{
		if (IsPlaying())
		{
			StopPlayback();
		}
		else
		{
			StartPlayback();
		}
	}

	/// <summary>
	/// A bass player with bass analysis data available chooses between chord and bass
	/// transcription; everyone else goes straight to chord transcription.
	/// </summary>
	private void HandleTranscribeChords()
	{
		StopPlayback();

		// Ask which one if it's bass and we have bass...
		if (ProfileManager.CurrentInstrument == Instrument.Bass &&
		    AudioAnalysisData != null && AudioAnalysisData.BassData != null)
		{
			TranscriptionLevelMenuPage.Show(StartCreatingExerciseFromEstimates, SongAnalysisFlow.TranscriptionMode.Chords,
			                                SongAnalysisFlow.TranscriptionMode.Undefined, SongAnalysisFlow.TranscriptionMode.Bass);
		}
		else
		{
			StartCreatingExerciseFromEstimates(SongAnalysisFlow.TranscriptionMode.Chords);
		}
	}

	/// <summary>
	/// Snapshots the current tab, score and analysis into one input, runs CreateExercise on the
	/// thread pool and delivers the result on the main thread behind a waiting screen. The
	/// subscription is tied to this GameObject through AddTo and is not kept in
	/// analysisProcessSubscription.
	/// </summary>
	private void StartCreatingExerciseFromEstimates(SongAnalysisFlow.TranscriptionMode transcriptionMode)
	{
		var analysisInput = new SongAnalysisFlow.Input(tabEditorCanvas.GetCurrentMusicScoreTab(), ScoreData, AudioAnalysisData);
		var analysisProcessObservable = Observable.Start(() => SongAnalysisFlow.CreateExercise(analysisInput, transcriptionMode), Scheduler.ThreadPool)
			.ObserveOnMainThread();

		GenericWaitingScreen.ShowFor(analysisProcessObservable,
			RenderAnalysisResults,
			OnAnalysisError,
			"Creating exercise...",
			false,
			true
		).AddTo(this);
	}

	/// <summary>
	/// With performTranscription true, an empty tab and no significant tempo changes, transcription
	/// starts at once. In all other cases a confirmation names bass notes or chords from the
	/// current instrument, and choice 0 starts it.
	/// </summary>
	void HandleBackingTrackTranscription(bool performTranscription = false, SongAnalysisFlow.TranscriptionMode transcriptionMode = SongAnalysisFlow.TranscriptionMode.Chords)
	{
		// if there's no events, let's do the transcription right away (previously would have required a backing track reload)
		if (performTranscription && !tabEditorCanvas.HasScoreEvents() && !ScoreData.TimeGrid.HasSignificantTempoChanges())
		{
			StartCreatingExerciseFromEstimates(transcriptionMode);
			return;
		}
		string instrument = ProfileManager.CurrentInstrument == Instrument.Bass ? "bass notes" : "chords";
		GenericChoicePopup.Show(string.Format("Detect {0}", instrument), string.Format("Automatically fills the exercise with {0} from the backing track. All existing notes will be deleted.", instrument),
			new[] { "Ok", "Cancel" }, (chosenIndex) => { if (chosenIndex == 0) StartCreatingExerciseFromEstimates(transcriptionMode); }, true);
	}

	/// <summary>
	/// Playback stops at once; alignment starts after the waiting screen's fade-in duration has
	/// passed.
	/// </summary>
	void HandleAutoAlignAction(bool max = false)
	{
		StopPlayback();

		this.ExecuteWithDelay(MenuPage<GenericWaitingScreen>.Instance.FadeInDuration,
			() => { StartAutoAlignAfterInfoPopup(max); });
	}
		
	/// <summary>
	/// Fades the part markers while manual align is on and keeps the flag, top bar controls and tab
	/// canvas mode in step.
	/// </summary>
	void SetManualAlignActive(bool active)
	{
		tabEditorCanvas.SetPartMarkersFaded(active);
		isManualAlignEnabled = active;
		ShowManualAlignControls(active);
	}

	/// Called by the manual align button
	public void ExitManualAlignMode()
	{
		ShowManualAlignControls(false);
	}

	/// <summary>
	/// Sets isManualAlignEnabled and passes it to both the top bar and the tab canvas;
	/// ExitManualAlignMode reaches only this step and leaves the part marker fading as it is.
	/// </summary>
	void ShowManualAlignControls(bool active)
	{
		isManualAlignEnabled = active;
		topBar.ShowManualAlignControls(isManualAlignEnabled);
		tabEditorCanvas.SetManualAlignEnabled(isManualAlignEnabled);
	}

	/// Called delta moving audio by Manual Align
	/// x seconds to left or right from the end
	public void ManualMoveAudioAlign(TimeSpan moveAmountInAudioTime)
	{
		// Only one button is offered, so index 0 applies the move. Any other result redraws the
		// waveform from the stored alignment, dropping the dragged preview. A move of 0.25 s reads
		// "Move all audio by 0.250 seconds?".
		GenericChoiceBox.Show( string.Format( "Move all audio by {0:0.000} seconds?", moveAmountInAudioTime.TotalSeconds ), new string[] { "Yes" }, (chosenIndex) =>
		{
			if (chosenIndex == 0)
			{
				MoveAudioInTime(moveAmountInAudioTime);
			}
			else
			{
				// Redrawing reverts GUI back to using the root of the song
				RedrawWaveform(ScoreData.TimeGrid.HasSignificantTempoChanges());
			}
		}, true );
	}

	public void SetAudioInfoTextMoveAmount(TimeSpan? moveAmountInAudioTime)
	{
		topBar.SetAudioInfoTextMoveAmount(moveAmountInAudioTime);
	}

	/// <summary>
	/// A zero move with no tempo override shows the tempo range message and redraws. With an
	/// override, the user picks between moving one sync point and retiming the following tempos;
	/// without one, only the single move is offered. For example, a 0.1234 s move with tempo 121.47
	/// reads "Move sync point by 0.123 seconds?" and "Resulting tempo 121.5 bpm".
	/// </summary>
	public void MoveSyncPointInTime(int gridIndex, TimeSpan backingTrackRootOffset, TimeSpan moveAmountInAudioTime, double? overridenTempo)
	{
		// MAKE TIMING CHANGES

		if (moveAmountInAudioTime == TimeSpan.Zero &&
			overridenTempo.HasValue == false)
		{
			GenericChoiceBox.Show(
				string.Format("The tempo values must be between {0:0} and {1:0} bpm", 20f, 480f),
				new string[] { "OK" }, (chosenIndex) =>
			{
				RedrawWaveform(ScoreData.TimeGrid.HasSignificantTempoChanges());
			}, true);
			return;
		}

		if( overridenTempo.HasValue )
		{
			// Ask the user if the tempo should be changed
			GenericChoiceBox.Show( string.Format( "Move sync point by {0:0.000} seconds?\nResulting tempo {1:###.#} bpm",
				moveAmountInAudioTime.TotalSeconds, overridenTempo.Value ), new string[] { "Move one", string.Format( "Tempo to {0:###.#}", overridenTempo.Value ) }, ( chosenIndex ) =>
			{
				if( chosenIndex == 0 )
				{
					MoveSingleSyncPointInTime(gridIndex, backingTrackRootOffset);
				}
				else if(chosenIndex == 1)
				{
					MoveSyncPointAndMatchFollowingTempos(gridIndex, overridenTempo.Value);
				}
				else
				{
					// Redrawing reverts GUI back to using the root of the song
					RedrawWaveform(ScoreData.TimeGrid.HasSignificantTempoChanges());
				}
			}, true );
		}
		else
		{
			// Ask the user if the temporal location should be changed
			GenericChoiceBox.Show( string.Format( "Move sync point by {0:0.000} seconds?", moveAmountInAudioTime.TotalSeconds ), new string[] { "Yes, only this sync point" }, ( chosenIndex ) =>
			{
				if( chosenIndex == 0 )
				{
					MoveSingleSyncPointInTime(gridIndex, backingTrackRootOffset);
				}
				else
				{
					// Redrawing reverts GUI back to using the root of the song
					RedrawWaveform(ScoreData.TimeGrid.HasSignificantTempoChanges());
				}
			}, true );
		}
	}

	/// <summary>
	/// Loads the track in a coroutine; the success callback re-aligns the score using the first
	/// measure start of the current timing model.
	/// </summary>
	public void LoadBackingTrack(string backingTrackURL, SongAnalysisFlow.TranscriptionMode transcriptionMode = SongAnalysisFlow.TranscriptionMode.Undefined, bool IgnoreOpenPopup = false)
	{
		StartCoroutine(LoadBackingTrackFromUrl(backingTrackURL, transcriptionMode, () =>
		{
			ReAlignWithCurrentOffset();
		}, IgnoreOpenPopup));
	}

	public void HandleOnBackingTrackHelperClick()
	{
		HandleEditorAction(EditorActions.EditBackingTrack, gameObject);
	}


	/// <summary>
	/// Stops playback and closes popups before exporting. Refreshing with part marker joining folds
	/// equal-timed tab events into one, and the audio link and transcription state are then written
	/// into the song. Community edits are saved immediately; other songs go through the save page,
	/// which reports back through OnAfterSaveCallback.
	/// </summary>
	void SaveEditorSongPressed()
	{
		if (audioTrack.PlaybackState == PlaybackState.Playing)
		{
			StopPlayback();
		}
		TabEditorCanvas.Instance.ClosePopups(); // this MUST happen because for some copy events we want to split comma separated text fields into multiple events when poping up closes.

		Analytics.SongEditStart(new Dictionary<string, object>());

		// Sync score and tab from tab
		RefreshScoreDependentData(true);

		// Transfer Audio track information to editor song
		ScoreData.PrepareForCreationExport(ScoreData.OriginalSong.SongAudioLink, transcribedEventCount > 0, exerciseTranscriptionMode);

		// Save Song
		if(ScoreData.IsCommunityEditedSong)
			SongSavePage.SaveCommunityEditImmediate(Performance.CreateSong(ScoreData), ScoreData.CreatePerformanceMetaData());
		else
			SongSavePage.ShowForSong(Performance.CreateSong(ScoreData), ScoreData.CreatePerformanceMetaData(), OnAfterSaveCallback);
	}

	/// <summary>
	/// A failed save leaves the editor open. A successful one exits the editor and, when practice
	/// was chosen, opens the user's songs.
	/// </summary>
	void OnAfterSaveCallback(bool startsPractice, bool saveSuccessful)
	{
		if(!saveSuccessful)
			return;

		ExitEditor();

		if(startsPractice)
			SongMenuPage.GoToMySongs(true);
	}

	void HandleEditorTabEventModified(EditorTabEvent musicScoreTabEvent, EventArgs e)
	{
		DoDelayedEventExport();
	}

	void HandleBarsModified(EventArgs e)
	{
		// When adding or modifying measures, make sure all events are in place and all measures
		// in score occur in the tab as well.
		DoDelayedEventExport();
	}

	/// <summary>
	/// Coalesces bursts of edits into one refresh: the first event schedules it, and later events
	/// return while it is pending. Ten edits within 0.2 s cause one refresh. The flag is cleared
	/// before refreshing, so an edit raised during the refresh schedules another pass.
	/// </summary>
	void DoDelayedEventExport()
	{
		if (scoreExportPending)
			return;

		scoreExportPending = true;

		this.ExecuteWithDelay(scoreExportDelay, () =>
		{
			scoreExportPending = false;
			RefreshScoreDependentData();
		});
	}

	/// <summary>
	/// Buttons react on pointer up, and the helper button on click. The two static events hold
	/// delegates to this instance, which is why RemoveEventTriggers runs on exit and on destroy.
	/// </summary>
	void AddEventTriggers()
	{
		BackToGameModeButton.gameObject.AddEventTrigger(EventTriggerType.PointerUp, () => ExitEditorButtonPressed());
		SaveSongButton.gameObject.AddEventTrigger(EventTriggerType.PointerUp, () => SaveEditorSongPressed());
		backingTrackHelperButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, () => HandleOnBackingTrackHelperClick());

		EditorTabEvent.EditorTabEventModified += this.HandleEditorTabEventModified;
		TabEditorCanvas.BarsModified += HandleBarsModified;
	}

	void RemoveEventTriggers()
	{
		if ( EditorTabEvent.EditorTabEventModified != null )
		{
			EditorTabEvent.EditorTabEventModified -= this.HandleEditorTabEventModified;
		}
		if ( TabEditorCanvas.BarsModified != null )
		{
			TabEditorCanvas.BarsModified -= this.HandleBarsModified;
		}
	}

	/// <summary>
	/// Runs on every tab scroll through the static ScrollChanged event. Copy mode ends, the edge
	/// gradients follow the canvas, with the left one switched only when its state actually
	/// changes, and the timeline slider is moved to match.
	/// </summary>
	public void HandleScrollChange()
	{
		tabEditorCanvas.ExitCopyModeOnScroll();

		// fading at both ends
		if (tabEditorCanvas.ShouldShowLeftGradient())
		{
			if (!leftGradient.activeSelf)
			{
				leftGradient.SetActive (true);
			}
		}
		else
		{
			if (leftGradient.activeSelf)
			{
				leftGradient.SetActive (false);
			}
		}
		if (tabEditorCanvas.ShouldShowRightGradient()) 
		{
			rightGradient.SetActive (true);
		} 
		else 
		{
			rightGradient.SetActive (false);
		}

		UpdateTimelinePosition();
	}

	public void SetUITempoInBpm(float tempo)
	{}

	/// <summary>
	/// Fill missing measure section in MusicScoreTab.
	/// </summary>
	public bool FillMeasures(bool updateWholeGUI = true)
	{
		StopPlayback();
		RefreshScoreDependentData();
		int measuredNeeded = MeasureUtils.CalculateFillMeasureCount(tabEditorCanvas.GetCurrentMusicScoreTab(), BackingTrack.Duration, ScoreData.TimeGrid);
		if (measuredNeeded == 0)
		{
			topBar.ShowBarsNoteAndClose("No bars to add");
			return false;
		}
		string message = string.Format("Added {0} {1}", measuredNeeded, measuredNeeded == 1? "bar" : "bars");
		topBar.ShowBarsNoteAndClose(message);

		// Update the GUI
		if (updateWholeGUI) 
		{
			tabEditorCanvas.ReCreateMeasureAndGridLines();
		}

		tabEditorCanvas.TriggerBarEvent();

		return true;
	}

	/// <summary>
	/// Remove empty measures from the end
	/// </summary>
	public bool TrimMeasures(bool updateWholeGUI = true)
	{
		StopPlayback();
		RefreshScoreDependentData();

		int measuredToRemove = MeasureUtils.CalculateTrimMeasureCount(tabEditorCanvas.GetCurrentMusicScoreTab(), BackingTrack.Duration, ScoreData.TimeGrid);
		if (measuredToRemove == 0)
		{
			topBar.ShowBarsNoteAndClose("No empty bars to trim");
			return false;
		}
		string message = string.Format("Removed {0} {1}", measuredToRemove, measuredToRemove == 1 ? "bar" : "bars");
		topBar.ShowBarsNoteAndClose(message);

		tabEditorCanvas.FinalizeMeasureUpdate(tabEditorCanvas.GetCurrentMusicScoreTab(), updateWholeGUI);
		return true;
	}

	/// <summary>
	/// Marquee selection and the helper objects are both off while bars edit mode is on and come
	/// back when it ends.
	/// </summary>
	void SetBarsEditModeActive(bool active)
	{
		topBar.IsInBarsEditMode = active;
		tabEditorCanvas.SetMarqueeAllowed(!topBar.IsInBarsEditMode);
		tabEditorCanvas.SetBarsEditMode(topBar.IsInBarsEditMode, HandleEditorAction);

		ShowHelpers(!topBar.IsInBarsEditMode);
	}

	/// <summary>
	/// The helper objects hide while part marker edit mode is on; the edit mode also receives
	/// HandleEditorAction to raise its own actions.
	/// </summary>
	void SetPartMarkersEditModeActive(bool active)
	{
		topBar.IsInPartMarkersEditMode = active;
		tabEditorCanvas.SetPartMarkersEditMode(topBar.IsInPartMarkersEditMode, HandleEditorAction);
		ShowHelpers(!topBar.IsInPartMarkersEditMode);
	}

	/// <summary>
	/// Only one popup at a time: the method returns while another is open. The popup takes the sync
	/// line's tempo and is placed at the tapped object's parent plus the offset. A one-finger
	/// rotation recognizer is registered around the popup's screen position, and CloseTempoPopup
	/// later removes it.
	/// </summary>
	public void OpenTempoPopup(GameObject gameObject, Vector2 gameObjectPositionOffset, PopupPointerDirection popupPointerDirection, AudioSyncLine audioSyncLine)
	{
		if (IsPopupOpen())
		{
			return;
		}

		tempoPopup = (TempoPopup)Instantiate(tempoPopupPrefab);
		tempoPopup.name = tempoPopupPrefab.name;
		tempoPopup.SetTempo((float) audioSyncLine.Tempo);
		tempoPopup.SetPopupPointerDirection(popupPointerDirection);
		SetPopupParent(tempoPopup.transform, gameObject.transform.parent, gameObjectPositionOffset); // Attach on the top

		// Rotaters & Sliders
		oneFingerRotationRecognizer = new OneFingerRotationRecognizer();
		TouchKit.addGestureRecognizer(oneFingerRotationRecognizer);
		// base.gameObject is needed because the gameObject parameter hides the component's own
		// property; the popup position is projected through the canvas's child camera so rotation
		// is measured around the popup's centre on screen.
		oneFingerRotationRecognizer.targetPosition = (Vector2)base.gameObject.GetComponentInChildren<Camera>().WorldToScreenPoint(tempoPopup.transform.position);
		oneFingerRotationRecognizer.gestureRecognizedEvent += HandleOnOneFingerRotate;

		tempoPopup.InjectDependencies(audioSyncLine, CloseTempoPopup);
		audioSyncLine.SetTempoHighlight(true);
	}

	/// <summary>
	/// Collapses all tempo changes into the single global tempo and drops the alignment metadata;
	/// the refresh then computes a fresh timing model from the score before the waveform is
	/// recalculated.
	/// </summary>
	void OverrideTemposWithSingleValue()
	{
		tabEditorCanvas.OverrideTempoChangesWithSingleGlobalValue();
		ScoreData.SetAlignmentMetaData(null);

		RefreshScoreDependentData();
		RedrawWaveform( true );
	}

	/// <summary>
	/// Same placement and single-popup rule as the tempo popup; the popup starts from the sync
	/// line's beats and beat type, and UpdateTimeSignature receives its result.
	/// </summary>
	public void OpenTimeSignaturePopup(GameObject gameObject, Vector2 gameObjectPositionOffset, PopupPointerDirection popupPointerDirection, AudioSyncLine audioSyncLine)
	{
		if (IsPopupOpen())
		{
			return;
		}

		timeSignaturePopup = (TimeSignaturePopup)Instantiate(timeSignaturePopupPrefab);
		timeSignaturePopup.name = timeSignaturePopupPrefab.name;
		timeSignaturePopup.SetPopupPointerDirection(popupPointerDirection);
		timeSignaturePopup.InjectDependencies(audioSyncLine, UpdateTimeSignature);
		timeSignaturePopup.Nominator = audioSyncLine.TimeSignature.Beats;
		timeSignaturePopup.Denominator = audioSyncLine.TimeSignature.BeatType;
		SetPopupParent(timeSignaturePopup.transform, gameObject.transform.parent, gameObjectPositionOffset); // Attach on the top

		audioSyncLine.SetTimeSignatureHighlight(true);
	}

	public void CloseBarsPopup()
	{
		topBar.CloseBarsPopup();
	}

	/// <summary>
	/// The rotation recognizer and highlight are always removed, including on cancel. Only the
	/// master sync line applies a tempo. If the tab or time grid already has tempo changes, the
	/// user must confirm before they are overwritten; otherwise the new tempo is applied directly.
	/// </summary>
	void CloseTempoPopup(float tempo, bool active, AudioSyncLine audioSyncLine)
	{
		oneFingerRotationRecognizer.gestureRecognizedEvent -= HandleOnOneFingerRotate;
		TouchKit.removeGestureRecognizer(oneFingerRotationRecognizer);

		// Remove highlight
		audioSyncLine.SetTempoHighlight(false);

		// Cancelled
		if (active == false)
		{
			return;
		}

		if (audioSyncLine.IsMasterSyncLine)
		{
			if (HasMultipleTemposInTab() || ScoreData.TimeGrid.HasSignificantTempoChanges())
			{
				GenericChoicePopup.Show("Tempo changes detected", "The song has tempo changes. Override them with single value?",
					new[] { "Yes", "Cancel" }, (chosenIndex) => { if (chosenIndex == 0) { tabEditorCanvas.TempoInBPM = tempo; OverrideTemposWithSingleValue(); } }, false);
			}
			else
			{
				tabEditorCanvas.TempoInBPM = tempo;
				OverrideTemposWithSingleValue();
			}
		}
	}

	/// <summary>
	/// Unchanged values and non-master sync lines apply nothing. For a master line changed to 3/4,
	/// the user is asked "Set the time signature of all measures to 3/4?", and the change
	/// propagates through the tab canvas only on Yes.
	/// </summary>
	void UpdateTimeSignature(int nominator, int denominator, AudioSyncLine audioSyncLine)
	{
		audioSyncLine.SetTimeSignatureHighlight(false);

		if (nominator != audioSyncLine.TimeSignature.Beats ||
			denominator != audioSyncLine.TimeSignature.BeatType)
		{
			TimeSignature newTimeSignature = new TimeSignature(nominator, denominator, MusicXMLUtils.Structure.TimeSymbol.normal);
			if (audioSyncLine.IsMasterSyncLine)
			{
				string stringRepresentation = newTimeSignature.Beats + "/" + newTimeSignature.BeatType;
				GenericChoicePopup.Show("Time signature change", "Set the time signature of all measures to " + stringRepresentation + "?",
					new[] { "Yes", "Cancel" }, (chosenIndex) => 
					{ 
						if (chosenIndex == 0) 
						{ 
							audioSyncLine.TimeSignature = newTimeSignature;
							tabEditorCanvas.ChangeTimeSignature(newTimeSignature, true);
						} 
					}, false);
			}
		}
	}

	/// <summary>
	/// Reuses a single status box, parented under this canvas, and only moves its bottom edge and
	/// replaces its text on later calls.
	/// </summary>
	void OpenStatusTextBox(string text, float verticalOffset)
	{
		if (statusTextBox == null)
		{
			statusTextBox = (StatusTextBox)Instantiate(statusTextBoxPrefab);
			statusTextBox.transform.SetParent(transform, false);
		}
		var statusTextBoxTransform = statusTextBox.GetComponent<RectTransform>();
		statusTextBoxTransform.localScale = Vector3.one;
		RectTransformExtensions.SetBottom(statusTextBoxTransform, verticalOffset);
		statusTextBox.SetText(text);
	}

	/// <summary>
	/// Safe to call when no box exists; the field is cleared so the next OpenStatusTextBox creates
	/// a new box.
	/// </summary>
	void CloseStatusTextBox()
	{
		if (statusTextBox == null)
			return;
		GameObject.DestroyObject(statusTextBox.gameObject);
		statusTextBox = null;
	}

	public bool IsPlaying()
	{
		return audioTrack.PlaybackState == PlaybackState.Playing;
	}

	public bool DoesEditedSongContainBackingTrack()
	{
		if (ScoreData == null || ScoreData.OriginalSong == null)
		{
			return false;
		}

		return IsBackingTrackPresent();
	}

	/// <summary>
	/// A loaded track with zero duration counts as no backing track.
	/// </summary>
	bool IsBackingTrackPresent()
	{
		return BackingTrack != null && BackingTrack.Duration > TimeSpan.Zero;
	}

	/// <summary>
	/// Builds the timeline once. It reads audioTrack through a lambda and scrolls the tab through
	/// SetScrollPosition. Its sibling index is set just below the top bar's, so the top bar draws
	/// over it. The timeline starts hidden until the delayed activation in Start.
	/// </summary>
	void CreateTimeline()
	{
		if( songTimeline != null )
			return;

		songTimeline = (SongTimeline)Instantiate(timelinePrefab);
		songTimeline.InjectDependencies(() => audioTrack, tabEditorCanvas.SetScrollPosition);
		songTimeline.transform.SetParent(transform, true);
		songTimeline.transform.localScale = Vector3.one;

		var slotTransform = songTimeline.GetComponent<RectTransform>();
		slotTransform.anchoredPosition = timelinePrefab.GetComponent<RectTransform>().anchoredPosition;
		songTimeline.transform.SetSiblingIndex(topBar.transform.GetSiblingIndex() - 1);

		ShowTimeline( false );

		UpdatePlaybackRange();
		UpdateScoreToTimeline();
	}

	void ShowTimeline(bool show)
	{
		if( songTimeline != null )
			songTimeline.gameObject.SetActive(show);
	}

	void UpdateScoreToTimeline()
	{
		songTimeline.RenderTabMarkers(tabEditorCanvas.GetCurrentMusicScoreTab(), ScoreData.TimeGrid, exerciseRange);
	}

	/// <summary>
	/// While playing, the slider follows the audio position; when stopped, it shows where playback
	/// would start from the cursor.
	/// </summary>
	void UpdateTimelinePosition()
	{
		if (songTimeline == null) return;

		if (IsPlaying())
		{
			songTimeline.SetSliderPosition(audioTrack.CurrentPlaybackPosition);
		}
		else
		{
			TimeSpan scorePositionInSeconds = GetCurrentEditorPlaybackStartPositionInSeconds();
			songTimeline.SetSliderPosition(scorePositionInSeconds);
		}
	}

	/// <summary>
	/// Only the first error is shown; later calls do nothing while an error popup exists.
	/// </summary>
	void ShowPopupError(string text)
	{
		if (errorPopup == null)
		{
			errorPopup = (EditorErrorPopup)Instantiate(errorPopupPrefab);
			errorPopup.transform.SetParent(errorPopupPosition);
			errorPopup.transform.localScale = Vector3.one;
			errorPopup.transform.localPosition = Vector3.zero;
			errorPopup.ShowNotification(text);
		}
	}

	/// <summary>
	/// Refreshes the score first so the loop range and synth metronome positions match the tab.
	/// Playback then loops over the exercise range and begins at the time under the playback
	/// cursor.
	/// </summary>
	void StartPlayback()
	{
		RefreshScoreDependentData();
		UpdateAudioTrack();
		TimeSpan scorePositionInSeconds = GetCurrentEditorPlaybackStartPositionInSeconds();
		SetPlaybackPositionToTime(scorePositionInSeconds);

		audioTrack.Play(false);
	}

	/// <summary>
	/// Also called when nothing is playing, since pausing and muting an idle track are harmless.
	/// </summary>
	void StopPlayback()
	{
		audioTrack.Pause();
		tabSynth.Mute();
	}

	/// <summary>
	/// Stopping leaves the UI unchanged; Paused and every other state that is not Playing switch
	/// the UI to stopped.
	/// </summary>
	void HandlePlaybackStateChange(PlaybackState state)
	{
		switch (state)
		{
		case PlaybackState.Playing:
			TransitionUIToPlayingState();
			break;
		case PlaybackState.Stopping:
			break;
		case PlaybackState.Paused:
			audioTrack.Pause();
			TransitionUIToStoppedState();
			break;
		default:
			TransitionUIToStoppedState();
			break;
		}
	}

	void TransitionUIToPlayingState()
	{
		topBar.SetPlayState(true);
		tabEditorCanvas.TransitionUIToPlayingState();
		InitYtGUIPositionerIfNecessary();
		if (ytGuiPositioner != null) ytGuiPositioner.Show(true);
	}

	void TransitionUIToStoppedState()
	{
		topBar.SetPlayState(false);
		tabEditorCanvas.TransitionUIToStoppedState();
		if (ytGuiPositioner != null) ytGuiPositioner.Show(false);
	}

	/// <summary>
	/// Works only for a SongVideoAudioTrack and only once per positioner; the source may return no
	/// positioner, in which case nothing is shown.
	/// </summary>
	private void InitYtGUIPositionerIfNecessary()
	{
		if (ytGuiPositioner != null) return;
		if (!(BackingTrack is SongVideoAudioTrack)) return;

		var songVideoAudioTrack = (SongVideoAudioTrack) BackingTrack;
		ytGuiPositioner = songVideoAudioTrack.PlaybackSource.GetGUIPositioner();
		if (ytGuiPositioner != null) ytGuiPositioner.Position(new Vector2(400f, 225f), new Vector2(0f, -80f));
	}

	void SetPlaybackPositionToTime(TimeSpan time)
	{
		audioTrack.SeekPlaybackPosition(time, true, true);
	}

	/// <summary>
	/// Converts the tab's playback cursor pixel position into audio time through the canvas's
	/// coordinate converter.
	/// </summary>
	TimeSpan GetCurrentEditorPlaybackStartPositionInSeconds()
	{
		float scorePositionInPixels = tabEditorCanvas.GetScrollingPositionForCursorPlaybackStart();
		TimeSpan scorePositionInSeconds = tabEditorCanvas.CoordsToAudioAndExerciseTimeConverter.GetTimeAt(scorePositionInPixels);
		scorePositionInSeconds.ClampToPositive();
		return scorePositionInSeconds;
	}

	/// <summary>
	/// With a loaded score, the tab is built from the part at ExerciseTrackId; otherwise a default
	/// empty score for the profile's instrument supplies its first part.
	/// </summary>
	MusicScoreTab InitializeMusicScoreTab()
	{
		if ( ScoreData != null )
		{
			Score score = ScoreData.Score;
			Part exercisePart = score.Parts[ScoreData.ExerciseTrackId];
			return MusicScoreTab.ConvertFromPart(exercisePart);
		}
		else
		{
			Instrument instrument = ProfileManager.CurrentInstrument;
			var fourStringBassScore = MusicScore.Utilities.CreateDefaultEmptyScore(4, 96, instrument);
			return MusicScoreTab.ConvertFromPart(fourStringBassScore.Parts[0]);
		}
	}

	/// <summary>
	/// Labels follow the save path in SaveEditorSongPressed: own songs save in place, community
	/// edits save immediately, and anything else is saved as a copy.
	/// </summary>
	void SetSaveSongButtonText()
	{
		if (ScoreData.IsOwnSong)
			SaveSongButton.GetComponentInChildren<Text>().text = "Save";
		else if (ScoreData.IsCommunityEditedSong)
			SaveSongButton.GetComponentInChildren<Text>().text = "Save edit";
		else
			SaveSongButton.GetComponentInChildren<Text>().text = "Save a copy";
	}

	void StartAutoAlignAfterInfoPopup(bool max)
	{
		tabEditorCanvas.ClosePopups();
		HandleAlignAutomatically(max);
	}

	/// <summary>
	/// Runs AlignToAudio on the thread pool and shows the result on the main thread behind a
	/// waiting screen. The subscription is stored, which blocks the exit button until
	/// RenderAnalysisResults or OnAnalysisError clears it.
	/// </summary>
	void HandleAlignAutomatically(bool max = true)
	{
		Analytics.AutoAlignStarted();

		var analysisInput = new SongAnalysisFlow.Input(tabEditorCanvas.GetCurrentMusicScoreTab(), ScoreData, AudioAnalysisData);
		var analysisProcessObservable = SongAnalysisFlow.AlignToAudio(analysisInput, max)
			.SubscribeOn(Scheduler.ThreadPool)
			.ObserveOnMainThread();

		analysisProcessSubscription = GenericWaitingScreen.ShowFor(analysisProcessObservable,
			RenderAnalysisResults,
			OnAnalysisError,
			"Syncing audio, adjusting tempos...",
			false,
			false
		);
	}

	/// <summary>
	/// Only logs and resets the pending flags and the subscription; the editor's score and tab are
	/// left as they were.
	/// </summary>
	void OnAnalysisError(Exception e)
	{
		YLog.UnityLogger(YLog.Level.ERROR, "Error in analysis action : " + e);
		analysisProcessSubscription = null;
		isTranscriptionPending = false;
		isInSongImportMode = false;
	}

	/// <summary>
	/// Cancel handler for the "Analyzing audio..." screen. During a song import it leaves the
	/// editor, after a short delay; in every case it clears the pending flags.
	/// </summary>
	void OnAnalysisCancel()
	{
		if (isInSongImportMode)
		{
			StartCoroutine(ExitEditorDelayed());
		}
		isTranscriptionPending = false;
		isInSongImportMode = false;
	}

	private IEnumerator ExitEditorDelayed()
	{
		yield return new WaitForSeconds( 0.3f ); // give some time for coroutines to fade out
		ExitEditor();
	}

	/// <summary>
	/// An error status only clears state. Otherwise the tempo is taken from the new alignment, the
	/// tab and ScoreData are replaced, and the range, timeline and synth are updated. A
	/// MissingReferenceException, which Unity raises when a destroyed object is touched, ends the
	/// update quietly; the subscription is cleared either way.
	/// </summary>
	void RenderAnalysisResults (SongAnalysisFlow.Result sessionResult)
	{
		if (sessionResult.Status == SongAnalysisFlow.ResultStatus.Error)
		{
			analysisProcessSubscription = null;
			isInSongImportMode = false;
			return;
		}

		try
		{
			RefreshSongTempoFromAlignment(sessionResult.EditorScoreData);

			tabEditorCanvas.UpdateMusicScoreTab(sessionResult.MusicScoreTab);
			ScoreData = sessionResult.EditorScoreData;
			UpdatePlaybackRange();
			UpdateScoreToTimeline();
			tabSynth.ExportTabMetronomePositions(tabEditorCanvas.GetCurrentMusicScoreTab(), ScoreData.TimeGrid.GetAudioTimeForRolledOutBeatTime);

			if (sessionResult.IsAlignCompleted)
			{
				// After a completed alignment, a new global time signature is adopted only when
				// every measure shares the first measure's signature. For example, all 3/4 against
				// a 4/4 canvas switches to 3/4, while a single 4/4 measure among them leaves the
				// canvas unchanged.
				TimeSignature initialTimeSignature = sessionResult.MusicScoreTab.TabMeasures.First().Time;

				if (!initialTimeSignature.Equals(tabEditorCanvas.TimeSignature))
				{
					bool allSame = sessionResult.MusicScoreTab.TabMeasures.Select( measure => measure.Time ).All( timeSignature => timeSignature.Equals( initialTimeSignature ) );
					if (allSame)
					{
						YLog.UnityLogger( YLog.Level.DEBUG, "Updating changed (global) time signature to "+initialTimeSignature );
						tabEditorCanvas.ChangeTimeSignature(initialTimeSignature, false); // Do not propagate recursiveness to GUI model here as the timing model gets computed after this
					}
				}
				tabEditorCanvas.ReDraw();
				tabEditorCanvas.TriggerBarEvent();
				RedrawWaveform(ScoreData.TimeGrid.HasSignificantTempoChanges());
			}
			transcribedEventCount = sessionResult.TranscribedEventCount;
			exerciseTranscriptionMode = sessionResult.TranscriptionMode;
			if (sessionResult.TranscribedEventCount > 0)
			{
				Analytics.TranscriptionSuccess();
				tabEditorCanvas.ReDraw();
			}
			if (isInSongImportMode)
			{
				isInSongImportMode = false;
			}
		}
		catch (MissingReferenceException) { }

		analysisProcessSubscription = null;
	}

	/// <summary>
	/// Uses the tempo at time zero of the new time grid as the editor's displayed tempo.
	/// </summary>
	void RefreshSongTempoFromAlignment(Performance performance)
	{
		float tempo = AudioAlignment.GetTempoAt(TimeSpan.Zero, performance.TimeGrid);
		tabEditorCanvas.TempoInBPM = tempo;
		SetUITempoInBpm (tempo);
	}

	/// <summary>
	/// The score is synced from the tab before aligning so alignment works on the current edits;
	/// the refresh afterwards recomputes everything that depends on the aligned timing.
	/// </summary>
	void AlignWithConstantOffset(float minimumStartTimeInSec)
	{
		SyncScoreFromTabCanvas();
		AudioAlignment.AlignToSong(ScoreData, minimumStartTimeInSec, ScoreData.TimeGrid);
		RefreshScoreDependentData();
	}

	/// <summary>
	/// Optionally merges equal-timed tab events into the tab itself, then converts the tab to a new
	/// score. ScoreData becomes a copy carrying that score, and its timing model is rebuilt from
	/// the score and the time grid's tempo changes before the score is returned.
	/// </summary>
	Performance SyncScoreFromTabCanvas(bool joinPartMarkersWithNoNotesBetween = false)
	{
		MusicScoreTab musicScoreTab = tabEditorCanvas.GetCurrentMusicScoreTab();
		if(joinPartMarkersWithNoNotesBetween)
			musicScoreTab.JoinTabEventsWithEqualTiming();
		Score score = musicScoreTab.ConvertToScore();
		ScoreData = ScoreData.WithScore( score );

		AlignmentMetaData timingModel = AudioAlignment.ComputeTimingModelFromScoreAndTempoChanges(score, ScoreData.TimeGrid);
		ScoreData.SetAlignmentMetaData(timingModel);
		return ScoreData;
	}

	/// <summary>
	/// Bars and events of the original song are merged before the tab is converted. Metronome
	/// positions are mapped to audio time through the time grid's rolled-out beat conversion.
	/// </summary>
	void RefreshScoreDependentData (bool joinPartMarkersWithNoNotesBetween = false)
	{
		SongLogicUtils.MergeBarsAndEvents (ScoreData.OriginalSong);
		SyncScoreFromTabCanvas( joinPartMarkersWithNoNotesBetween );
		UpdatePlaybackRange();
		UpdateScoreToTimeline ();
		tabSynth.ExportTabMetronomePositions(tabEditorCanvas.GetCurrentMusicScoreTab(), ScoreData.TimeGrid.GetAudioTimeForRolledOutBeatTime);
	}

	/// <summary>
	/// The range always starts at zero and ends at the tab's length in audio time.
	/// </summary>
	void UpdatePlaybackRange()
	{
		exerciseRange = TimeRange.FromStartAndEnd(TimeSpan.Zero, tabEditorCanvas.GetTabLengthInAudioTime());
	}

	void ToggleSynthPlayback(bool synthEnabled, GameObject toggleGameObject)
	{
		topBar.SetSynthPlaybackActive(synthEnabled, toggleGameObject);
		tabSynth.PlayNotes = synthEnabled;
	}

	void ToggleClickPlayback(bool clickEnabled, GameObject toggleGameObject)
	{
		topBar.SetClickPlaybackActive(clickEnabled, toggleGameObject);
		tabSynth.PlayMetronome = clickEnabled;
	}

	/// <summary>
	/// Playback loops within the exercise range, so with a 90 s tab it wraps from 90 s back to 0 s.
	/// </summary>
	private void UpdateAudioTrack()
	{
		audioTrack.SetAudioSource(loadedBackingTrack, true);
		audioTrack.Loop = true;
		audioTrack.LoopStartTime = exerciseRange.Start;
		audioTrack.LoopEndTime = exerciseRange.End;
	}

	/// <summary>
	/// Keeps the current audio offset by taking the first measure's start from the timing model, or
	/// 0 when there is none. For example, measure starts of 1.5, 3.5, and so on give 1.5 s. The old
	/// measure information is dropped before the score is re-aligned with that constant offset.
	/// </summary>
	public void ReAlignWithCurrentOffset()
	{
		// Keep the current offset computed from a completed song analysis
		float minimumStartTimeInSec = 0;

		AlignmentMetaData metaData = ScoreData.AlignmentMetaDataInfo ;
		if (metaData != null)
		{
			if (metaData.measureStartTimesInAudioSec != null && metaData.measureStartTimesInAudioSec.Length > 0)
			{
				minimumStartTimeInSec = metaData.measureStartTimesInAudioSec[0];
			}
			// Remove measure infomation
			ScoreData.SetAlignmentMetaData(null);
		}
		AlignWithConstantOffset (minimumStartTimeInSec);
	}

	/// <summary>
	/// The transform parameter hides the component's own transform, while gameObject here is the
	/// editor's. The popup is placed at the anchor's world position, and the offset is then added
	/// to its prefab anchored position.
	/// </summary>
	void SetPopupParent(Transform transform, Transform parent, Vector2 effectorPosition)
	{
		transform.SetParent(gameObject.transform);
		transform.position = parent.position;

		// Apply position
		((RectTransform)transform.transform).anchoredPosition = effectorPosition + ((RectTransform)transform.transform).anchoredPosition;
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Does nothing without a backing track. The move is negated into a minimum start time, so
	/// moving the audio by +0.5 s aligns with a minimum start of -0.5 s.
	/// </summary>
	void MoveAudioInTime(TimeSpan moveAmountInAudioTime)
	{
		if (!DoesEditedSongContainBackingTrack())
		{
			return;
		}

		float minimumStartTimeInSec = (float)-moveAmountInAudioTime.TotalSeconds;
		if (IsPlaying())
		{
			StopPlayback();
		}
		AlignWithConstantOffset(minimumStartTimeInSec);
		RedrawWaveform(ScoreData.TimeGrid.HasSignificantTempoChanges());
	}

	/// <summary>
	/// All three sync point moves follow the same steps: sync the score from the tab, apply the
	/// AudioAlignment change to ScoreData, refresh the dependent data, then redraw the waveform.
	/// </summary>
	void MoveSingleSyncPointInTime(int gridIndex, TimeSpan beatRootOffset)
	{
		SyncScoreFromTabCanvas();
		AudioAlignment.MoveSyncPointInTime(ScoreData, gridIndex, beatRootOffset, ScoreData.TimeGrid);

		RefreshScoreDependentData();
		RedrawWaveform(ScoreData.TimeGrid.HasSignificantTempoChanges());
	}

	void MoveSyncPointAndFollowingOnesInTime(int gridIndex, TimeSpan beatRootOffset)
	{
		SyncScoreFromTabCanvas();
		AudioAlignment.MoveSyncPointsInTime(ScoreData, gridIndex, beatRootOffset, ScoreData.TimeGrid);

		RefreshScoreDependentData();
		RedrawWaveform(ScoreData.TimeGrid.HasSignificantTempoChanges());
	}

	void MoveSyncPointAndMatchFollowingTempos(int gridIndex, double tempo)
	{
		SyncScoreFromTabCanvas();
		AudioAlignment.OverrideTemposOfNextTempoChangesByPinningBeatsInTime(ScoreData, gridIndex, tempo);

		RefreshScoreDependentData();
		RedrawWaveform(ScoreData.TimeGrid.HasSignificantTempoChanges());
	}

	/// <summary>
	/// Loads a new backing track from a URL. It clears the current audio source and alignment,
	/// releases a video track, loads with progress on the waiting screen, then re-aligns at a zero
	/// offset. Errors and over-long tracks show a popup and leave the editor in import mode. On
	/// success the link and reference are replaced and the callback runs; only a changed track
	/// starts analysis, optionally with a pending transcription.
	/// </summary>
	IEnumerator LoadBackingTrackFromUrl(string url, SongAnalysisFlow.TranscriptionMode transcriptionMode = SongAnalysisFlow.TranscriptionMode.Undefined,
		Action loadSuccessClearback = null, bool IgnoreOpenPopup = false)
	{
		isInSongImportMode = IgnoreOpenPopup;

		GenericWaitingScreen.StartWaiting(gameObject, "Loading background track...", false, null);
		audioTrack.SetAudioSource(null, true);
		Disposable.SafeDispose(ref ytGuiPositioner);

		ScoreData.SetAlignmentMetaData(null);

		if( loadedBackingTrack != null && loadedBackingTrack.Target is SongVideoAudioTrack )
		{
			Disposable.SafeDispose(ref loadedBackingTrack);
			audioTrack.ClearAllAudioData();
			AudioTrackLoader.UnloadYouTubePlayerIfExists();
		}

		SongAudioLink newSongAudioLink = SongAudioLink.FromUrl(url);

		var yieldInstruction = AudioTrackLoader.LoadAudioTrack(newSongAudioLink, null, GenericWaitingScreen.FloatProgressListener, null)
			.ToYieldInstruction(false);
		yield return yieldInstruction;

		ReferenceCounted<AudioTrack> newSongAudioTrack = yieldInstruction.Result;

		// Shut the generic waiting screen since the audio track has been reloaded/changed.
		GenericWaitingScreen.StopWaiting(gameObject);

		// Runs whatever the load outcome, so the score is re-aligned at a zero offset even when
		// the track fails to load.
		AlignWithConstantOffset(0f);

		if (newSongAudioTrack == null)
		{
			GenericErrorPopup.Show("Error loading background track.\nPlease check the submitted URL.", null);

			if(IgnoreOpenPopup)
				ExitEditor();
		}
		else if (newSongAudioTrack.Target.Duration > SongConstants.SongMaxLength)
		{
			GenericErrorPopup.Show(string.Format("Too long backing track. Maximum length {0} minutes.", SongConstants.SongMaxLength.TotalMinutes), null);

			if(IgnoreOpenPopup)
				ExitEditor();
		}
		else
		{
			ScoreData.OriginalSong.SongAudioLink = newSongAudioLink;

			// A video track was released before loading, which leaves loadedBackingTrack null, so
			// reloading a video always counts as a change and starts analysis.
			bool audioTrackChanged = (loadedBackingTrack == null || loadedBackingTrack.Target != newSongAudioTrack.Target);
			ReferenceCounted.Assign(ref loadedBackingTrack, newSongAudioTrack);

			if (loadSuccessClearback != null)
				loadSuccessClearback();

			if (audioTrackChanged)
			{
				// The analysis screen is cancellable except on Android; cancelling goes through
				// OnAnalysisCancel.
				GenericWaitingScreen.StartWaiting(gameObject, "Analyzing audio...", !PlatformDefines.Android, OnAnalysisCancel);

				topBar.SetMelodyTranscriptionEnabled(newSongAudioTrack.Target is SongVideoAudioTrack);
				if( transcriptionMode != SongAnalysisFlow.TranscriptionMode.Undefined )
				{
					isTranscriptionPending = true;
					exerciseTranscriptionMode = transcriptionMode;
				}
				UpdateAudioAnalysisData();
				topBar.SetBackingTrackEnabled(IsBackingTrackPresent());
				backingTrackHelperButton.gameObject.SetActive(!IsBackingTrackPresent());
			}
		}
	}

	/// <summary>
	/// Does nothing without an audio link or with link type NONE. Each status from the stream
	/// replaces the analysis data and recalculates the waveform. Completed stores the cached
	/// analysis id and then either runs the pending transcription or closes the waiting screen;
	/// Queued shows "Processing audio...". Each call adds another subscription tied to this
	/// GameObject.
	/// </summary>
	void UpdateAudioAnalysisData()
	{
		CloseStatusTextBox();

		// Get audio analysis from backend or from the database and update
		if (ScoreData.OriginalSong.SongAudioLink == null || ScoreData.OriginalSong.SongAudioLink.AudioUrlType == AudioUrlVideoHostingType.NONE)
			return;

		AudioAnalysisData.GetExtractedAudioData(ScoreData.OriginalSong.SongAudioLink).Subscribe(status =>
		{
			AudioAnalysisData = status.AnalysisData;
			RedrawWaveform(true);

			if (status.Status == AudioAnalysisData.CalculationStatus.Completed)
			{
				// Save the id for cached analysis for future use
				if (status.MetaData != null)
				{
					ScoreData.OriginalSong.SongAudioLink.ExtractedAudioDataId = status.MetaData.Id;
				}
				if (isTranscriptionPending)
				{
					isTranscriptionPending = false;
					HandleBackingTrackTranscription(true, exerciseTranscriptionMode);
				}
				else
				{
					GenericWaitingScreen.StopWaiting(gameObject);
				}
			}
			else if (status.Status == AudioAnalysisData.CalculationStatus.Queued)
			{
				OpenStatusTextBox("Processing audio...", -90);
			}
		}, ex =>
		{
			Debug.LogWarning("Error loading audio analysis data: " + ex);
			GenericWaitingScreen.StopWaiting(gameObject);
			GenericErrorPopup.Show("Failed to analyze audio. Some of the SongCreator features are not available.", null);
		}).AddTo(this);
	}

	/// <summary>
	/// Draws with whatever is available: zero duration without a track and no rough waveform
	/// without analysis data. The boolean result comes from the tab canvas.
	/// </summary>
	public bool RedrawWaveform( bool recalculate )
	{
		RoughWaveform rw = null;
		TimeSpan backingTrackDuration = TimeSpan.Zero;
		if (BackingTrack != null) backingTrackDuration = BackingTrack.Duration;
		if (AudioAnalysisData != null) { rw = AudioAnalysisData.RoughWaveform; }

		return tabEditorCanvas.ReDrawWaveform(rw, ScoreData.TimeGrid, backingTrackDuration, recalculate);
	}

	/// <summary>
	/// Given to the top bar in Start; automatic controls need chroma and onset data to be present.
	/// </summary>
	bool AreAutomaticControlsActive()
	{
		return AudioAnalysisData != null && AudioAnalysisData.ChromaData != null && AudioAnalysisData.Onsets != null;
	}

	/// <summary>
	/// Counts the editor as blocked while the RectTransformExtensions screen-space check on this
	/// canvas passes or the waiting screen is in the menu stack.
	/// </summary>
	bool IsPopupOpen()
	{
		return RectTransformExtensions.IsInScreenSpace(GetComponent<RectTransform>())
			|| SingletonBehaviour<MenuManager>.Instance.IsInStack(MenuPage<GenericWaitingScreen>.Instance);
	}

	void ShowHelpers(bool show)
	{
		helperRootObject.gameObject.SetActive(show);
	}

	void OnIncomingNotification(IncomingNotification<MissionSongAnalysisNotificationData> notification)
	{
		OnExtractedAudioDataReadyNotification(notification.Data);
	}

	/// <summary>
	/// Goes through all independent editor edit modes and deactivates all except the one passed by the
	/// EditorAction parameter.
	/// </summary>
	void DeactivateOtherToggleableEditModes(EditorActions ignoredAction)
	{
		switch (ignoredAction)
		{
		case EditorActions.BarsEdit:
			SetPartMarkersEditModeActive(false);
			SetManualAlignActive(false);
			break;
		case EditorActions.PartMarkersEdit:
			SetBarsEditModeActive(false);
			SetManualAlignActive(false);
			break;
		case EditorActions.ManualAlign:
			SetBarsEditModeActive(false);
			SetPartMarkersEditModeActive(false);
			break;
		default:
			break;
		}
	}
}
