/*
 * Drives the in-gameplay recording menu. It starts and stops screen recording, toggles the webcam
 * overlay, asks for camera and photo-gallery permission when needed, and animates a small options
 * menu. Initialize stores the injected services and subscribes to notation changes. Awake hides
 * the info panels and builds three ControlState helpers. Start subscribes to the webcam manager's
 * streams and the recorder's Status stream, and each change re-runs UpdateEnabledButtons and
 * UpdateWelcomeMessage. Gameplay playback resumes only when the recorder moves from Starting to
 * Recording.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class GameplayRecordingMenuPage : AnimatedMenuPage<GameplayRecordingMenuPage> {
	/// <summary>
	/// Ties a button's two indicator objects to its CanvasGroup, so one flag swaps which indicator
	/// shows and another sets interactivity with a dimmed look.
	/// </summary>
	private class ControlState {
		private readonly GameObject selectedIndicator;
		private readonly GameObject notSelectedIndicator;
		private readonly CanvasGroup buttonCanvasGroup;

		public ControlState(GameObject selectedIndicator, GameObject notSelectedIndicator, CanvasGroup buttonCanvasGroup) {
			this.selectedIndicator = selectedIndicator;
			this.notSelectedIndicator = notSelectedIndicator;
			this.buttonCanvasGroup = buttonCanvasGroup;
		}

		/// <summary>
		/// Selected has no field of its own: the getter reads the first indicator's active flag,
		/// and the setter keeps the two indicators opposite.
		/// </summary>
		public bool Selected {
			get { return selectedIndicator.activeSelf; }
			set {
				selectedIndicator.SetActive(value);
				notSelectedIndicator.SetActive(!value);
			}
		}

		public bool Enabled {
			get { return buttonCanvasGroup.interactable; }
			set {
				buttonCanvasGroup.interactable = value;
				// A disabled button stays on screen at a quarter opacity rather than being hidden.
				buttonCanvasGroup.alpha = value ? 1f : 0.25f;
			}
		}
	}

	[Header("Menu page elements")]
	[SerializeField] private CanvasGroup webCamButtonCanvasGroup;
	[SerializeField] private GameObject enableWebCamIndicator;
	[SerializeField] private GameObject disableWebCamIndicator;

	[Space(10)]
	[SerializeField] private CanvasGroup recordButtonCanvasGroup;
	[SerializeField] private GameObject startRecordingIndicator;
	[SerializeField] private GameObject stopRecordingIndicator;
	
	[Space(10)]
	[SerializeField] private CanvasGroup optionsButtonCanvasGroup;
	[SerializeField] private GameObject openOptionsIndicator;
	[SerializeField] private GameObject hideOptionsIndicator;
	
	[Space(10)]
	[SerializeField] private CanvasGroup optionsMenuCanvasGroup;

	[Space(10)]
	[SerializeField] private Button backToMissionButton;

	[Space(10)]
	[SerializeField] private GameObject loadingFullscreenPanel;
	[SerializeField] private GameObject adjustYourCameraInfoPanel;
	[SerializeField] private GameObject hitRecordInfoPanel;
	
	/// <summary>
	/// Panel visibility lives only in each GameObject's active flag, so these properties never
	/// drift from the scene state.
	/// </summary>
	private bool LoadingPanelVisible {
		get { return loadingFullscreenPanel.activeSelf; }
		set { loadingFullscreenPanel.SetActive(value); }
	}
	
	private bool AdjustYourCameraPanelVisible {
		get { return adjustYourCameraInfoPanel.activeSelf; }
		set { adjustYourCameraInfoPanel.SetActive(value); }
	}
	
	private bool HitRecordPanelVisible {
		get { return hitRecordInfoPanel.activeSelf; }
		set { hitRecordInfoPanel.SetActive(value); }
	}
	
	private EvaluationInput args;
	private WebCamViewerManager webCamViewerManager;
	private IRecordingService gameplayRecorder;
	private NotationManager notationState;
	private IPermissions permissions;
	private IPermissionAnalytics permissionAnalytics;
	
	/// <summary>
	/// Holds the running options-menu tween so the next show or hide can kill it first; it is set
	/// back to null when a sequence completes.
	/// </summary>
	private Sequence optionsMenuAnimation;
	private GameplayRecordingMenuPage.ControlState recordControl;
	private GameplayRecordingMenuPage.ControlState webCamControl;
	private GameplayRecordingMenuPage.ControlState optionsControl;
	
	public static void Show(bool setupCamera) {
		CreateInstance().ShowInstance(setupCamera);
	}
	
	/// <summary>
	/// The camera is turned on only when the caller asks and tab notation is showing, the same
	/// condition under which UpdateEnabledButtons enables the webcam button.
	/// </summary>
	private void ShowInstance(bool setupCamera) {
		Open();
		bool isTabView = notationState.CurrentVisibleNotations == NotationManager.VisibleNotations.Tab;
		if (setupCamera && isTabView) {
			ToggleCamera();	
		}
	}
		
	/// <summary>
	/// Does nothing when no instance exists.
	/// </summary>
	public static void Hide() {
		if (Instance == null) {
			return;
		}
		Instance.Close();
	}
	
	/// <summary>
	/// Clears the dimming overlay that UpdateWelcomeMessage may have turned on before the base
	/// class closes the page.
	/// </summary>
	protected override void Close() {
		if (webCamViewerManager != null) {
			webCamViewerManager.DarkForegroundVisible = false;
		}
		base.Close();
	}
	
	[Inject]
	public void Initialize(EvaluationInput args, NotationManager notationState, IRecordingService gameplayRecorder,
		IPermissions permissions, IPermissionAnalytics permissionAnalytics, WebCamViewerManager webCamViewerManager) {
		this.args = args;
		this.notationState = notationState;
		this.gameplayRecorder = gameplayRecorder;
		this.permissions = permissions;
		this.permissionAnalytics = permissionAnalytics;
		this.webCamViewerManager = webCamViewerManager;

		// Each notation change re-runs UpdateEnabledButtons, and AddTo disposes the subscription
		// together with this object.
		this.notationState.NotationChanged
			.WhileEnabled(this)
			.Subscribe(_ => NotationChanged())
			.AddTo(this);
	}
	
	protected override void Awake() {
		base.Awake();
		LoadingPanelVisible = false;
		AdjustYourCameraPanelVisible = false;
		HitRecordPanelVisible = false;
		// Each ControlState takes its selected indicator first. For recording that is the stop
		// indicator, because Selected means a recording is in progress; likewise the webcam's
		// disable indicator and the options' hide indicator.
		recordControl = new ControlState(stopRecordingIndicator, startRecordingIndicator, recordButtonCanvasGroup);
		webCamControl = new ControlState(disableWebCamIndicator, enableWebCamIndicator, webCamButtonCanvasGroup);
		optionsControl = new ControlState(hideOptionsIndicator, openOptionsIndicator, optionsButtonCanvasGroup);
	}

	private void Start() {
		webCamViewerManager.DarkForegroundVisible = false;
		UpdateEnabledButtons();
		UpdateWelcomeMessage();

		// Whether the viewer is on screen drives the webcam button's selected state and the
		// instruction panels, while a visibility change only re-evaluates which buttons are
		// enabled.
		webCamViewerManager.IsWebCamViewerOnScreen
			.Subscribe(HandleWebCamOnScreen)
			.AddTo(this);
		webCamViewerManager.IsWebCamViewerVisible
			.Subscribe(_ => HandleWebCamVisibility())
			.AddTo(this);
		gameplayRecorder.Status
			.Subscribe(HandleGameplayRecordingStatus)
			.AddTo(this);
		// track previous and current values
		var transition = gameplayRecorder.Status
			.Scan(new {Previous = GameplayRecorderStatus.Idle, Current = GameplayRecorderStatus.Idle},
				(agg, x) => new {Previous = agg.Current, Current = x});
		// Scan starts from Idle/Idle and pairs each status with the one before it. For example,
		// Starting then Recording yields (Idle, Starting) and then (Starting, Recording), and only
		// the second pair resumes play.
		transition
			.Subscribe(t => HandleGameplayRecordingStatusTransition(t.Previous, t.Current))
			.AddTo(this);

		// The back button is hidden while the pause menu is visible, which also makes
		// OnBackPressed return early.
		MenuPage<PauseMenuPage>.Visible
			.Subscribe(visible => backToMissionButton.gameObject.SetActive(!visible))
			.AddTo(this);
	}
	
	public void CameraButtonPressed() {
		Analytics.CustomEvent("Webcam", "MGPM Recording Menu", args.LoadedSongData.Song.SongId, null);
		ToggleCamera();
	}

	private void ToggleCamera() {
		if (webCamViewerManager == null) {
			return;
		}

		switch (permissions.ForVideoCapture) {
			case PermissionStatus.NotDetermined:
				// Asks for permission and re-enters ToggleCamera when the request emits, so the
				// switch runs again with the updated status.
				permissions.RequestPermissionForVideoCapture()
					.Subscribe(_ => ToggleCamera())
					.AddTo(this);
				break;

			case PermissionStatus.Restricted:
				DisplayVideoCapturePermissionPopup("Camera permission settings are restricted.");
				break;

			case PermissionStatus.Denied:
				DisplayVideoCapturePermissionPopup(
					"To be able to record yourself along with the song, we need camera permissions.");
				break;

			case PermissionStatus.Authorized:
				// The loading panel covers the screen until the webcam manager invokes the
				// completion callback.
				LoadingPanelVisible = true;
				webCamViewerManager.ToggleWebCamViewerInMainGameplay(true, 0.5f,
					() => LoadingPanelVisible = false);
				break;

			default:
				throw new System.Exception("Unknown Camera permission status: " +
				                    permissions.ForVideoCapture);
		}
	}

	public void RecordButtonPressed() {
		
		// This check comes first, so a device that cannot record logs no analytics event and shows
		// no permission prompt.
		if (!gameplayRecorder.CanRecord) {
			ShowErrorMessage("Screen recording is not available on this device.");
			return;
		}

		UpdateWelcomeMessage();

		// Only Idle and Recording act. A press during Starting, Stopping or Finished changes
		// nothing beyond the welcome message refreshed above.
		switch (gameplayRecorder.Status.Value) {
			case GameplayRecorderStatus.Idle:
				Analytics.CustomEvent("Start", "MGPM Recording Menu", args.LoadedSongData.Song.SongId, null);

				switch (permissions.ForSystemPhotoGallery) {
					case PermissionStatus.Denied:
						// A denied or restricted gallery still allows recording: StartRecording
						// runs if the user declines to open settings. NotDetermined starts
						// directly.
						DisplaySystemPhotoGalleryPermissionPopup(StartRecording, "To save your videos, please grant permission");
						break;
					case PermissionStatus.Restricted:
						DisplaySystemPhotoGalleryPermissionPopup(StartRecording, "Access to your Photo gallery is restricted");
						break;
					case PermissionStatus.NotDetermined:
					case PermissionStatus.Authorized:
						StartRecording();
						break;
					default:
						throw new System.Exception("Unknown Photo Gallery permission status: " + permissions.ForSystemPhotoGallery);
				}

				break;

			case GameplayRecorderStatus.Recording:
				Analytics.CustomEvent("Stop", "MGPM Recording Menu", args.LoadedSongData.Song.SongId, null);

				StopRecording();

				break;
		}
	}
	
	public void OptionsButtonPressed() {
		// The flag is flipped first and then picks the animation, which keeps the indicator and
		// the menu in step.
		optionsControl.Selected = !optionsControl.Selected;
		if (optionsControl.Selected) {
			ShowOptionsMenu();
		} else {
			HideOptionsMenu();
		}
	}
	
	public void MirrorButtonPressed() {
		if (webCamViewerManager == null) {
			return;
		}
		webCamViewerManager.ToggleMirroring();
		Analytics.CustomEvent("Toggle Mirroring", "MGPM Recording Menu", args.LoadedSongData.Song.SongId, null);
		GameplayTrackingManager.GameplayRecordingMirroringChanged(args.LoadedSongData.Song.SongId, webCamViewerManager.IsWebCamMirrored);
	}

	public void AspectRatioButtonPressed() {
		if (webCamViewerManager == null) {
			return;
		}

		webCamViewerManager.ToggleAspectRatio();
		Analytics.CustomEvent("Toggle Aspect Ratio", "MGPM Recording Menu", args.LoadedSongData.Song.SongId, null);
		GameplayTrackingManager.GameplayRecordingAspectRatioChanged(args.LoadedSongData.Song.SongId, webCamViewerManager.WebCamAspectRatio);
	}

	public override void OnBackPressed() {
		// While the back button is hidden, the press is ignored entirely, including the base
		// handling.
		if (!backToMissionButton.gameObject.activeInHierarchy) {
			return;
		}

		if (MainGameplayController.Instance != null) {
			Analytics.CustomEvent("Back To Mission", "MGPM Recording Menu", args.LoadedSongData.Song.SongId, null);
			MainGameplayController.Instance.ExitMainGameplay();
		}

		base.OnBackPressed();
	}
	
	private void NotationChanged() {
		UpdateEnabledButtons();
	}
	
	private void StartRecording() {
		// Mirroring and mode are copied into the session only when the viewer is visible;
		// otherwise those fields keep the session's defaults.
		var session = new GameplayRecordingSession(args.LoadedSongData.Song);
		session.IsWebCamActive = webCamViewerManager.IsWebCamViewerVisible.Value;
		if (session.IsWebCamActive) {
			session.IsWebCamMirrored = webCamViewerManager.IsWebCamMirrored;
			session.WebCamMode = webCamViewerManager.CurrentWebCamMode;
		}
		gameplayRecorder.StartRecording(true, session);
	}
	
	private void StopRecording() {
		// The session is marked as user-stopped before the recorder is told to stop.
		gameplayRecorder.Session.WasStoppedByUserInput = true;
		gameplayRecorder.StopRecording(false);
	}
	
	private void HandleWebCamOnScreen(bool show) {
		webCamControl.Selected = show;
		UpdateEnabledButtons();
		UpdateWelcomeMessage();
	}
	
	private void HandleWebCamVisibility() {
		UpdateEnabledButtons();
	}
	
	/// <summary>
	/// Transitional states show the loading panel and settled states hide it; the record button
	/// shows its stop indicator only while Recording.
	/// </summary>
	private void HandleGameplayRecordingStatus(GameplayRecorderStatus status) {
		switch (status) {
			case GameplayRecorderStatus.Starting:
			case GameplayRecorderStatus.Stopping:
				LoadingPanelVisible = true;
				break;
			case GameplayRecorderStatus.Idle:
			case GameplayRecorderStatus.Recording:
			case GameplayRecorderStatus.Finished:
				LoadingPanelVisible = false;
				break;
		}
		recordControl.Selected = status == GameplayRecorderStatus.Recording;
		UpdateEnabledButtons();
	}

	private void HandleGameplayRecordingStatusTransition(GameplayRecorderStatus previous, GameplayRecorderStatus current) {
		// Play resumes only on the Starting-to-Recording step, not when Recording follows any
		// other status.
		if (previous == GameplayRecorderStatus.Starting && current == GameplayRecorderStatus.Recording) {
			MainGameplayController.Instance.Play();
		}
	}

	/// <summary>
	/// The old Enabled values are read before they are overwritten, so optionsPossible means the
	/// options button was usable before this call. Example: in tab view with the webcam visible and
	/// options open, switching notation makes isTabView false. That makes webCamOnScreen false and
	/// disables the options button, and because the button was usable and selected, the menu is
	/// animated shut and deselected.
	/// </summary>
	private void UpdateEnabledButtons() {
		bool recordingPossible = gameplayRecorder.CanRecord;
		bool webCamPossible = webCamControl.Enabled;
		bool isTabView = notationState.CurrentVisibleNotations == NotationManager.VisibleNotations.Tab;
		bool optionsPossible = optionsControl.Enabled;
		bool webCamOnScreen = isTabView && webCamViewerManager != null && webCamViewerManager.IsWebCamViewerVisible.Value;

		recordControl.Enabled = recordingPossible;
		webCamControl.Enabled = isTabView;
		optionsControl.Enabled = webCamOnScreen;

		if (webCamViewerManager != null) {
			// Viewer visibility follows the notation: shown in tab view and hidden otherwise.
			webCamViewerManager.SetWebCamViewerVisibility(isTabView);
		}

		if (optionsPossible && !webCamOnScreen && optionsControl.Selected) {
			HideOptionsMenu();
			optionsControl.Selected = false;
		}
	}

	private void UpdateWelcomeMessage() {
		bool isTabView = notationState.CurrentVisibleNotations == NotationManager.VisibleNotations.Tab;
		// The screen is dimmed for instructions only when the recorder asks for them and tab view
		// is showing.
		UpdateWelcomeMessage(gameplayRecorder.ShouldDisplayRecordingInstructions && isTabView,
			webCamViewerManager != null && webCamViewerManager.IsWebCamViewerOnScreen.Value);
	}
	
	/// <summary>
	/// With dimming on, exactly one panel shows: the adjust-camera panel when the webcam is on
	/// screen, otherwise the hit-record panel. With dimming off, both are hidden.
	/// </summary>
	private void UpdateWelcomeMessage(bool showDimming, bool showWebCamKeepInFrameMessage) {
		webCamViewerManager.DarkForegroundVisible = showDimming;
		AdjustYourCameraPanelVisible = showDimming && showWebCamKeepInFrameMessage;
		HitRecordPanelVisible = showDimming && !showWebCamKeepInFrameMessage;
	}
	
	private void HideOptionsMenu(float duration = 0.25f) {
		AnimateOptionsMenu(0f, 90f, 1f, 0f, duration);
	}

	private void ShowOptionsMenu(float duration = 0.25f) {
		AnimateOptionsMenu(90f, 0, 0f, 1f, duration);
	}

	/// <summary>
	/// Snaps the menu to its start pose and kills any running tween without completing it, then
	/// fades and rotates together from time zero. Turning away to 90 degrees uses InCirc so the
	/// motion speeds up on exit; turning back to 0 uses OutCirc so it slows on arrival.
	/// </summary>
	private void AnimateOptionsMenu(float fromRotation, float toRotation, float fromAlpha, float toAlpha, float duration) {
		optionsMenuCanvasGroup.alpha = fromAlpha;
		optionsMenuCanvasGroup.transform.eulerAngles = new Vector3(0, 0, fromRotation);
		if (optionsMenuAnimation != null) {
			optionsMenuAnimation.Kill(false);
		}

		var ease = toRotation > 0 ? Ease.InCirc : Ease.OutCirc;
		optionsMenuAnimation = DOTween.Sequence();
		optionsMenuAnimation.Insert(0f, optionsMenuCanvasGroup.DOFade(toAlpha, duration));
		optionsMenuAnimation.Insert(0f, optionsMenuCanvasGroup.transform.DORotate(new Vector3(0, 0, toRotation), duration).SetEase(ease));
		// Clearing the field on completion lets the next call skip Kill.
		optionsMenuAnimation.OnComplete(() => optionsMenuAnimation = null);
		optionsMenuAnimation.Play();
	}
	
	private void ShowErrorMessage(string error) {
		// An empty or null message shows no popup.
		if (!string.IsNullOrEmpty(error)) {
			GenericErrorPopup.Show(error, null);
		}
	}

	private void DisplayVideoCapturePermissionPopup(string msg) {
		permissionAnalytics.TrackPermissionRetryDialog(PermissionType.VideoCapture);
		GenericChoicePopup.Show("Camera permission",
			string.Format("{0}\nPlease enable them from device settings.", msg),
			new string[] {"Take me there", "Cancel"},
			index => {
				// Only the first choice opens settings; Cancel leaves the camera off with no
				// further action.
				if (index == 0) {
					permissions.OpenApplicationSettings();
				}
			},
			false);
	}

	private void DisplaySystemPhotoGalleryPermissionPopup(System.Action continueCallback, string msg) {
		permissionAnalytics.TrackPermissionRetryDialog(PermissionType.SystemPhotoGallery);
		GenericChoicePopup.Show("Photo Gallery access",
			string.Format("<b>{0}</b>\n\nIf you continue, you will be unable to save your videos.\nOnly sharing will be enabled. Go to settings to give us access.", msg),
			new [] {"Go to Settings", "No thanks"},
			index => {
				// Opening settings does not start recording; any other choice runs the callback,
				// so recording continues without gallery access.
				if (index == 0) {
					permissions.OpenApplicationSettings();
				} else {
					continueCallback();
				}
			},
			true);
	}
}
