/*
 * Holds references to menu page, popup and overlay prefabs and creates copies of them on request.
 * Every public field is a prefab component set on the asset. On the first Instantiate call,
 * reflection walks those fields and builds a dictionary that maps each component's runtime type to
 * that component. Each call then looks up the requested type, clones that prefab under the given
 * parent while the prefab is briefly deactivated, and returns the matching component of the clone.
 * A type with no assigned field, or a type held by two fields, makes creation fail.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Other code reaches this asset through IMenuPrefabs, because PrefabLinkInstaller binds it only as
/// that interface.
/// </summary>
public class MenuPrefabs : ScriptableObject, IMenuPrefabs
{
	/// <summary>
	/// Each public field declared here is a lookup entry. The field's name plays no part, only the
	/// runtime type of the component it holds. Leaving a field empty in the asset drops that type
	/// from the lookup, and Instantiate then throws for it.
	/// </summary>
	public AbortAppLoadingScreen AbortAppLoadingScreen;

	public AudioCalibrationErrorPopup AudioCalibrationErrorPopup;

	public AuthAttributionMenuPage AuthAttributionMenuPage;

	public AuthSignUpMenuPage AuthSignUpMenuPage;

	public AuthStartUpMenuPage AuthStartUpMenuPage;

	public AuthLogInMenuPage AuthLogInMenuPage;

	public AuthForgotPassMenuPage AuthForgotPasswordMenuPage;

	public AuthAddEmailMenuPage AuthAddEmailMenuPage;

	public AuthSetUsernameMenuPage AuthSetUsernameMenuPage;

	public BannedNotification BannedNotification;

	public CollectionMenuPage CollectionMenuPage;

	public CollectionSearchMenuPage CollectionSearchMenuPage;

	public CollectionContextPopup CollectionContextPopup;

	public CreateAccountMenuPage CreateAccountMenuPage;

	public EditCollectionPage EditCollectionPage;

	public SelectCollectionPage SelectCollectionPage;

	public CreateContentMenuPage CreateContentMenuPage;

	public CreditsMenuPage CreditsMenuPage;

	public DevMenu DevMenu;

	public DiagnosticMenuPage DiagnosticMenuPage;

	public DummyMenuPage DummyMenuPage;

	public FingerColorsPopup FingerColorsPopup;

	public GenericChoiceBox GenericChoiceBox;

	public GenericChoicePopup GenericChoicePopup;

	public GenericContextPopup GenericContextPopup;

	public GenericErrorPopup GenericErrorPopup;

	public GenericLoadingScreen GenericLoadingScreen;

	public GenericInputBox GenericInputBox;

	public GenericMessageBox GenericMessageBox;

	public GenericWaitingScreen GenericWaitingScreen;

	public GetReadyMenuPage GetReadyMenuPage;

	public GuidedMissionMenuPage GuidedMissionMenuPage;

	public InitialMenuPage InitialMenuPage;

	public LevelUpPopup LevelUpPopup;

	public MissionCompletedPopup MissionCompletedPopup;

	public MenuBar MenuBar;

	public MinigameOverviewMenuPage MinigameOverviewMenuPage;

	public NativeVideoPlayer NativeVideoPlayer;

	public NewsMenuPage NewsMenuPage;

	public NoInternetPopup NoInternetPopup;

	public PianoNotationMenuPage PianoNotationMenuPage;

	public PortraitErrorPopup PortraitErrorPopup;

	public RatingMenuPage RatingMenuPage;

	public SkillTestEndMenuPage SkillTestEndMenuPage;

	public SongFilterMenuPage SongFilterMenuPage;

	public WorkoutsMenuPage WorkoutsMenuPage;

	public SongMenuPage SongMenuPage;

	public TopSearchMenuPage TopSearchMenuPage;

	public SongFailedMenuPage SongFailedMenuPage;

	public StandaloneWebViewMenuPage StandaloneWebViewMenuPage;

	public SyllabusMenuPage SyllabusMenuPage;

	public SyllabusLoadingMenuPage SyllabusLoadingMenuPage;

	public WhatIsYourPianoSetupScreen WhatIsYourPianoSetupScreen;

	public RateGateMenu RateGateMenu;

	public AssignmentsMenuPage AssignmentsMenuPage;

	public NotificationMenuPage NotificationMenuPage;

	public ChallengeHistoryMenuPage ChallengeHistoryMenuPage;

	public CurrentChallengeMenuPage CurrentChallengeMenuPage;

	public PreviousChallengeMenuPage PreviousChallengeMenuPage;

	public AudioCalibration AudioCalibration;

	public MissionMenuPage MissionMenuPage;

	public MissionEndMenuPage MissionEndMenuPage;

	public TrackSelectionMenu TrackSelectionMenu;

	public TeacherEnrollmentForm TeacherEnrollmentForm;

	public ClassroomMenuPage ClassroomMenuPage;

	public StudentSyllabusMenuPage StudentSyllabusMenuPage;

	public MinigameEndMenuPage MinigameEndMenuPage;

	public AddAssignmentForm AddAssignmentForm;

	public StudentInviteMenuPage StudentInviteMenuPage;

	public StudentInviteForm StudentInviteForm;

	public StudentMissionMenuPage StudentMissionMenuPage;

	public MassAssignmentForm MassAssignmentForm;

	public TermsOfServiceMenuPage TermsOfServiceMenuPage;

	public VariablesMenuPage VariablesMenuPage;

	/// <summary>
	/// Header only groups the fields in the Unity inspector. CreateTypeMappings picks up fields
	/// under any header in the same way.
	/// </summary>
	[Header("Song Overview and related")]
	public SongOverviewMenuPage SongOverviewMenuPage;

	public SongOverviewAndEndMenuPage SongOverviewAndEndMenuPage;

	public SongEndMenuPage SongEndMenuPage;

	public SongDetailsMenuPage SongDetailsMenuPage;

	public LeaderboardMenuPage LeaderboardMenuPage;

	public TaskMenuPage TaskMenuPage;

	[Header("Instrument Free")]
	public EarPuzzleMenuPage EarPuzzleMenuPage;

	public FindNoteMenuPage FindNoteMenuPage;

	[Header("Soundcheck")]
	public TroubleshootInputMenu TroubleshootMenu;

	public TroubleshootClippingMenu ClippingMenu;

	[Header("Onboarding, tuning and tuning tutorial")]
	public TuningSuccessMenuPage TuningSuccessMenuPage;

	public OnboardingInstrumentMenuPage OnboardingInstrumentMenuPage;

	public OnboardingSkillsMenuPage OnboardingSkillsMenuPage;

	public TunerIntroMenuPage TunerIntroMenuPage;

	public SkipTuningMenuPage SkipTuningMenuPage;

	public TunerMenuPage TunerMenuPage;

	public TuningTutorialMenuPage TuningTutorialMenuPage;

	public TuningInformationPopup TuningInformationPopup;

	public OnboardingScoreOverlay OnboardingScoreOverlay;

	public OnboardingEvaluationMenuPage OnboardingEvaluationMenuPage;

	public OnboardingSongMenuPage GenreSelectionMenuPage;

	[Header("Settings")]
	public AudioSetupMenuPage AudioSetupMenuPage;

	public GameSettingsMenuPage GameSettingsMenuPage;

	public ProfileSettingsMenuPage ProfileSettingsMenuPage;

	public NotificationsSettingsMenuPage NotificationsSettingsMenuPage;

	public SupportMenuPage SupportMenuPage;

	public LicenseMenuPage LicenseMenuPage;

	[Header("MGPM")]
	public NotationSelectionMenuPage NotationSelectionMenuPage;

	public SongTimeLineUI SongTimeLineUI;

	public PauseMenuTrigger PauseMenuTrigger;

	public Lyrics2DMenuPage Lyrics2DPage;

	public PauseMenuPage PauseMenuPage;

	public PianoKeysMenuPage PianoKeysMenuPage;

	public AutoPauseHint AutoPauseHint;

	public TextAnnotationPopup TextAnnotationPopup;

	public GuitarNeckPopup GuitarNeckPopup;

	public StringNearFarArrowPopup StringNearFarArrowPopup;

	public MainGamePlayScoreUI MainGamePlayScoreUI;

	public PracticeModeControlsUI PracticeModeControlsUI;

	public SongEditorControls SongEditorControls;

	public ChordDiagramShower ChordDiagramShower;

	public ChordReminder ChordReminder;

	public NavigationControlsMenuPage NavigationControlsMenuPage;

	public MixerMenuPage MixerMenuPage;

	public GameplayRecordingMenuPage GameplayRecordingMenuPage;

	public GameplayRecordingOptionMenuPage GameplayRecordingOptionMenuPage;

	public MasteryModeUI MasteryModeUI;

	public AdaptiveModeUI AdaptiveModeUI;

	[Header("Home / Guided Lesson")]
	public HomeMenuPage HomeMenuPage;

	public NewHomeMenuPage NewHomeMenuPage;

	public DailyLessonMenuPage DailyLessonMenuPage;

	public DailyLessonStageCarouselMenuPage DailyLessonStageCarouselMenuPage;

	public DailyLessonStagePlaylistMenuPage DailyLessonStagePlaylistMenuPage;

	public GuidedLessonStageMenuPage GuidedLessonStageMenuPage;

	[Header("Certificates")]
	public RequestCertificateMenuPage RequestCertificateMenuPage;

	public CertificateSentMenuPage CertificateSentMenuPage;

	[Header("Voice")]
	public HomeVoiceMenuPage HomeVoiceMenuPage;

	public VoiceRangeMenuPage VoiceRangeMenuPage;

	public VoiceOnboardingMenuPage VoiceOnboardingMenuPage;

	public ChaseVoiceNoteMenuPage ChaseVoiceNoteMenuPage;

	public VoiceMinigameMessageMenuPage VoiceMinigameMessageMenuPage;

	public ChaseVoiceNoteSuccessMenuPage ChaseVoiceNoteSuccessMenuPage;

	public ShieldVoiceTrainerMenuPage ShieldVoiceTrainerMenuPage;

	/// <summary>
	/// Field name and type differ here. Lookup goes by type, so this prefab is requested as
	/// Instantiate&lt;VibratoVisualizer&gt;, provided the assigned component is exactly that type
	/// and not a subclass.
	/// </summary>
	public VibratoVisualizer VibratoVisualizerMenuPage;

	public DeliveryVoiceTrainerMenuPage DeliveryVoiceTrainerMenuPage;

	public BreakOutMenuPage BreakOutMenuPage;

	public BreakOutSuccessMenuPage BreakOutSuccessMenuPage;

	public InteractiveVideoMenuPage InteractiveVideoMenuPage;

	public VoiceTeacherSelectionMenuPage VoiceTeacherSelectionMenuPage;

	public VoiceTeacherDetailsMenuPage VoiceTeacherDetailsMenuPage;

	public TrainingPlanMenuPage TrainingPlanMenuPage;

	public InteractiveVideoEditorMenuPage InteractiveVideoEditorMenuPage;

	public VideoSelectionMenuPage VideoSelectionMenuPage;

	public VideoDetailsMenuPage VideoDetailsMenuPage;

	public VideoEditorMenuPage VideoEditorMenuPage;

	public VideoEditorButtonsMenuPage VideoEditorButtonsMenuPage;

	public VideoEditorButtonsPopupMenuPage VideoEditorButtonsPopupMenuPage;

	public VideoEditorPitchTestMenuPage VideoEditorPitchTestMenuPage;

	public VideoEditorPitchDrawerMenuPage VideoEditorPitchDrawerMenuPage;

	public VideoEditorSpectrogramMenuPage VideoEditorSpectrogramMenuPage;

	public VideoEditorChaseNoteEventMenuPage VideoEditorChaseNoteEventMenuPage;

	public VideoEditorChaseNotePopupMenuPage VideoEditorChaseNotePopupMenuPage;

	public ChaseVoiceNoteEditorMenuPage ChaseVoiceNoteEditorMenuPage;

	public VideoEditorOptionsEventMenuPage VideoEditorOptionsEventMenuPage;

	public VideoEditorOptionsPopupMenuPage VideoEditorOptionsPopupMenuPage;

	public VideoEditorEndActionPopupMenuPage VideoEditorEndActionPopupMenuPage;

	public VideoEditorSongSelectionMenuPage VideoEditorSongSelectionMenuPage;

	public VideoEditorGenericEventMenuPage VideoEditorGenericEventMenuPage;

	public VideoEditorGenericPopupMenuPage VideoEditorGenericPopupMenuPage;

	public VideoEditorSaveMenuPage VideoEditorSaveMenuPage;

	public SongSelectionEditorMenuPage SongSelectionEditorMenuPage;

	public SpectrogramMenuPage SpectrogramMenuPage;

	public BreakOutEditorMenuPage BreakOutEditorMenuPage;

	public TransposeMenuPage TransposeMenuPage;

	public TextPopupMenuPage TextPopupMenuPage;

	public VoiceLyricsMenuPage VoiceLyricsMenuPage;

	[Header("Song Creator")]
	public BackingTrackMenuPage BackingTrackMenuPage;

	public SongSavePage SongSavePage;

	public TranscriptionLevelMenuPage TranscriptionLevelMenuPage;

	public YouTubeTranscriptionLevelMenuPage YouTubeTranscriptionLevelMenuPage;

	public ZFBrowserNewWindowMenuPage ZFBrowserNewWindowMenuPage;

	[Header("Revenue")]
	public LicensedPremiumMenuPage LicensedPremiumMenuPage;

	public FreeTrialMenuPage FreeTrialMenuPage;

	public ShopMenuPage ShopMenuPage;

	public AndroidPaymentUI AndroidPaymentUI;

	public FailedPaymentsNotificationPage FailedPaymentsNotificationPage;

	public PaywallMenuPage PaywallMenuPage;

	public PremiumPurchasedMenu PremiumPurchasedMenu;

	public PaymentDetailsMenuPage PaymentDetailsMenuPage;

	public AdvertisementMenuPage AdvertisementMenuPage;

	[Header("Mini Games")]
	public MGLickMenuPage MGLickMenuPage;

	public MGNotificationMenuPage MGNotificationMenuPage;

	[Header("Profile")]
	public ProfileStatsMenuPage ProfileStatsMenuPage;

	public FollowerMenuPage FollowerMenuPage;

	public FollowingMenuPage FollowingMenuPage;

	public FriendSearchMenuPage FriendSearchMenuPage;

	public PublicProfileMenuPage PublicProfileMenuPage;

	[Header("Profile activity")]
	public ProfileActivityMenuPage ProfileActivityMenuPage;

	public DailyGoalCongratsPopup DailyGoalCongratsPopup;

	[Header("Guides")]
	public SongsGuideMenuPage SongsGuideMenuPage;

	[Header("Play without Privaren")]
	public ChordChartMenuPage ChordChartMenuPage;

	[Header("Gameplay Recording")]
	public GameplayRecordingFinishMenuPage GameplayRecordingFinishMenuPage;

	[Header("Content Test")]
	public global::ContentTest.ContentTestFileMenuPage ContentTestFileMenuPage;

	public global::ContentTest.ContentTestMainOverlay ContentTestMainOverlay;

	public global::ContentTest.ContentTestLoginMenuPage ContentTestLoginMenuPage;

	/// <summary>
	/// Maps each component's runtime type to its prefab component. Unity does not serialize
	/// Dictionary fields, so the map is not stored in the asset. It is null until the first
	/// Instantiate call and is never rebuilt afterwards, so fields changed later on the same asset
	/// instance are not reflected.
	/// </summary>
	private Dictionary<Type, MonoBehaviour> typeMappings;

	private void CreateTypeMappings()
	{
		typeMappings = new Dictionary<Type, MonoBehaviour>();
		// DeclaredOnly limits the scan to fields declared by this object's runtime type, leaving
		// out inherited ones. Only public instance fields are returned, so the private
		// typeMappings is not scanned.
		FieldInfo[] fields = GetType().GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
		foreach (FieldInfo fieldInfo in fields)
		{
			// The as cast gives null for any field whose value is not a MonoBehaviour. The check
			// below uses Unity's overloaded !=, so unassigned or destroyed references are skipped
			// as well.
			MonoBehaviour monoBehaviour = fieldInfo.GetValue(this) as MonoBehaviour;
			if (monoBehaviour != null)
			{
				// The key is the component's actual type, not the field's declared type. Add
				// throws ArgumentException if two fields hold components of the same type, for
				// example the same prefab dragged into two slots. That exception escapes
				// Instantiate and leaves typeMappings non-null but partly filled, so later calls
				// do not rebuild it.
				typeMappings.Add(monoBehaviour.GetType(), monoBehaviour);
			}
		}
	}

	/// <summary>
	/// Clones the prefab registered for T under parent and returns the clone's component of type T.
	/// The match is exact: asking for a base class of the registered component's type finds
	/// nothing. The returned object is inactive, and activating it is left to the caller.
	/// </summary>
	public T Instantiate<T>(Transform parent) where T : MenuPage
	{
		// Builds the map on first use.
		if (typeMappings == null)
		{
			CreateTypeMappings();
		}
		Type typeFromHandle = typeof(T);
		MonoBehaviour monoBehaviour;
		// A missing type throws MissingReferenceException naming the type's full name instead of
		// returning null.
		if (!typeMappings.TryGetValue(typeFromHandle, out monoBehaviour))
		{
			throw new MissingReferenceException("Could not find MenuPrefabs reference for " + typeFromHandle.FullName);
		}
		// Deactivating the prefab first makes Instantiate produce an inactive clone. The clone's
		// Awake and OnEnable therefore do not run inside Instantiate, and the caller can configure
		// it before activating it.
		monoBehaviour.gameObject.SetActive(false);
		// Instantiating a component clones its whole GameObject and returns the clone's matching
		// component. That component has the key's type, which is T, so the cast succeeds.
		T result = (T)(object)UnityEngine.Object.Instantiate<MonoBehaviour>(monoBehaviour, parent);
		// Reactivates the shared prefab so it is left active for the next call.
		monoBehaviour.gameObject.SetActive(true);
		return result;
	}
}
