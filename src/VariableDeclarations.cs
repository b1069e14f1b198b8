/// <summary>
/// Declares named variables through LeanplumVariableSynchronizer, grouped into nested static
/// classes whose name strings start with a group prefix. The static constructor calls each group's
/// empty Init, and each group's field initializers are the CreateVariable calls. AllVariables
/// shares the registry's list, Initialize logs how many entries it holds, and Reset clears the
/// override on every entry.
/// </summary>
public static class VariableDeclarations
{
	/// <summary>
	/// Field initializers run before the static constructor body, but this is the same list object
	/// as the registry's, so entries added afterwards are visible here too; nothing in this class
	/// adds to it directly.
	/// </summary>
	public static readonly System.Collections.Generic.List<IVariable> AllVariables = LeanplumVariableRegistry.AllVariables;

	/// <summary>
	/// With an explicit static constructor, this runs before the first use of any static member,
	/// including Initialize and Reset. The Init calls run in this fixed order; their bodies are
	/// empty, so any effect can only come from the runtime initializing that group's static fields.
	/// </summary>
	static VariableDeclarations()
	{
		Activation.Init();
		Dsp.Init();
		Retention.Init();
		Engagement.Init();
		Revenue.Init();
		Misc.Init();
		Voice.Init();
	}

	/// <summary>
	/// Calling this guarantees the static constructor, and with it the Init sequence, has already
	/// run; the logged count is whatever the shared list holds at that moment.
	/// </summary>
	public static void Initialize()
	{
		UnityEngine.Debug.LogFormat("Initialized {0} variables", AllVariables.Count);
	}

	/// <summary>
	/// Clears each variable's override in list order, and an empty list does nothing; foreach
	/// throws if the list changes while it runs.
	/// </summary>
	public static void Reset()
	{
		foreach (IVariable variable in AllVariables)
		{
			variable.ClearValueOverride();
		}
	}

	public static class Activation
	{
		/// <summary>
		/// Empty in every group; its only role is to give the static constructor a reference to
		/// this class.
		/// </summary>
		public static void Init()
		{
		}

		/// <summary>
		/// Each string is the name passed to CreateVariable and the second argument is its default;
		/// renaming the C# field leaves that string unchanged.
		/// </summary>
		public static readonly VariableOverride<bool> DelayedSignup = LeanplumVariableSynchronizer.CreateVariable("Activation.Delayed Signup", false);
		public static readonly VariableOverride<bool> DynamicOnboarding = LeanplumVariableSynchronizer.CreateVariable("Activation.Dynamic Onboarding", false);
		public static readonly VariableOverride<bool> EnhancedAutopause = LeanplumVariableSynchronizer.CreateVariable("Activation.Enhanced Autopause", false);
		/// <summary>
		/// Six entries keyed 0 through 5, each key matching the number at the end of its variable
		/// name; every default is a new empty dictionary, so no two entries share a default
		/// instance.
		/// </summary>
		public static readonly System.Collections.Generic.Dictionary<int, VariableOverride<System.Collections.Generic.Dictionary<string, string>>> CarouselData = new System.Collections.Generic.Dictionary<int, VariableOverride<System.Collections.Generic.Dictionary<string, string>>> {{ 0, LeanplumVariableSynchronizer.CreateVariableWithDictionaryString("Activation.Carousel Data.0", new System.Collections.Generic.Dictionary<string, string>()) }, { 1, LeanplumVariableSynchronizer.CreateVariableWithDictionaryString("Activation.Carousel Data.1", new System.Collections.Generic.Dictionary<string, string>()) }, { 2, LeanplumVariableSynchronizer.CreateVariableWithDictionaryString("Activation.Carousel Data.2", new System.Collections.Generic.Dictionary<string, string>()) }, { 3, LeanplumVariableSynchronizer.CreateVariableWithDictionaryString("Activation.Carousel Data.3", new System.Collections.Generic.Dictionary<string, string>()) }, { 4, LeanplumVariableSynchronizer.CreateVariableWithDictionaryString("Activation.Carousel Data.4", new System.Collections.Generic.Dictionary<string, string>()) }, { 5, LeanplumVariableSynchronizer.CreateVariableWithDictionaryString("Activation.Carousel Data.5", new System.Collections.Generic.Dictionary<string, string>()) } };
	}

	public static class Dsp
	{
		public static void Init()
		{
		}

		/// <summary>
		/// The name prefix here is "DSP." although the class is Dsp; the two flags after this one
		/// default to true, unlike most flags in this file.
		/// </summary>
		public static readonly VariableOverride<bool> ImpulseResponseSending = LeanplumVariableSynchronizer.CreateVariable("DSP.Impulse Response Sending", false);
		public static readonly VariableOverride<bool> MultithreadedEvaluation = LeanplumVariableSynchronizer.CreateVariable("DSP.Multithreaded Evaluation", true);
		public static readonly VariableOverride<bool> DNNEvaluationForPiano = LeanplumVariableSynchronizer.CreateVariable("DSP.DNN Evaluation for Piano", true);
	}

	public static class Retention
	{
		public static void Init()
		{
		}

		/// <summary>
		/// Some names carry deeper paths such as "Retention.Edu." or "Retention.Content.", so the
		/// field name alone does not show the full string.
		/// </summary>
		public static readonly VariableOverride<bool> UseStrummingRegionsAlways = LeanplumVariableSynchronizer.CreateVariable("Retention.Use Strumming Regions Always", false);
		public static readonly VariableOverride<bool> StrummingRegionLabelsAbove = LeanplumVariableSynchronizer.CreateVariable("Retention.Strumming Region Labels Above", false);
		public static readonly VariableOverride<bool> DailyLesson = LeanplumVariableSynchronizer.CreateVariable("Retention.Daily Lesson.Daily Lesson", false);
		public static readonly VariableOverride<bool> PublicProfile = LeanplumVariableSynchronizer.CreateVariable("Retention.Public Profile", false);
		public static readonly VariableOverride<bool> ChordChart = LeanplumVariableSynchronizer.CreateVariable("Retention.Edu.Chord Chart", false);
		public static readonly VariableOverride<int> ChordChartEvaluationMode = LeanplumVariableSynchronizer.CreateVariable("Retention.Edu.Chord Chart Evaluation Mode", 2);
		public static readonly VariableOverride<bool> MasteryMode = LeanplumVariableSynchronizer.CreateVariable("Retention.Edu.Mastery Mode", false);
		public static readonly VariableOverride<int> YouTubeTranscriptionChoicesMode = LeanplumVariableSynchronizer.CreateVariable("Retention.YouTube Transcription Choices Mode", 0);
		public static readonly VariableOverride<bool> LicensedSongs = LeanplumVariableSynchronizer.CreateVariable("Retention.Content.Licensed Songs", false);
		public static readonly VariableOverride<bool> AdaptiveMode = LeanplumVariableSynchronizer.CreateVariable("Retention.Adaptive gameplay main gameplay mode", false);
		public static readonly VariableOverride<bool> GameplayRecording = LeanplumVariableSynchronizer.CreateVariable("Retention.Gameplay Recording", false);
	}

	public static class Engagement
	{
		/// <summary>
		/// Picks the per-instrument variable for the current instrument. Voice gets a fixed 15 that
		/// no variable can change, and any other instrument gets -1, the same value each
		/// per-instrument variable has as its default; for example, Piano with no override returns
		/// -1.
		/// </summary>
		public static int GuidedMissionUpToLevel
		{
			get
			{
				switch (ProfileManager.CurrentInstrument)
				{
					case Instrument.Guitar:
						return GuidedMissionGuitarUpToLevel.Value;
					case Instrument.Piano:
						return GuidedMissionPianoUpToLevel.Value;
					case Instrument.Ukulele:
						return GuidedMissionUkuleleUpToLevel.Value;
					case Instrument.Bass:
						return GuidedMissionBassUpToLevel.Value;
					case Instrument.Voice:
						return 15;
					default:
						return -1;
				}
			}
		}

		public static void Init()
		{
		}

		public static readonly VariableOverride<bool> SongOverviewAndEndMenu = LeanplumVariableSynchronizer.CreateVariable("Engagement.Song Overview And End Menu", false);
		public static readonly VariableOverride<bool> NewHomeScreen = LeanplumVariableSynchronizer.CreateVariable("Engagement.New Home Screen", false);
		public static readonly VariableOverride<int> NewHomeScreenRowOrder = LeanplumVariableSynchronizer.CreateVariable("Engagement.New Home Screen Row Order", 0);
		public static readonly VariableOverride<bool> GuidedLessonUnitMode = LeanplumVariableSynchronizer.CreateVariable("Engagement.Guided Lesson Unit Mode", false);
		/// <summary>
		/// These four feed GuidedMissionUpToLevel above; covering another instrument takes both a
		/// variable here and a case in that switch.
		/// </summary>
		public static readonly VariableOverride<int> GuidedMissionGuitarUpToLevel = LeanplumVariableSynchronizer.CreateVariable("Engagement.Guided Mission Guitar Up To Level", -1);
		public static readonly VariableOverride<int> GuidedMissionPianoUpToLevel = LeanplumVariableSynchronizer.CreateVariable("Engagement.Guided Mission Piano Up To Level", -1);
		public static readonly VariableOverride<int> GuidedMissionUkuleleUpToLevel = LeanplumVariableSynchronizer.CreateVariable("Engagement.Guided Mission Ukulele Up To Level", -1);
		public static readonly VariableOverride<int> GuidedMissionBassUpToLevel = LeanplumVariableSynchronizer.CreateVariable("Engagement.Guided Mission Bass Up To Level", -1);
	}

	public static class Revenue
	{
		public static void Init()
		{
		}

		/// <summary>
		/// The default is a list of four plan identifiers, built from an array so the variable
		/// starts with its own list instance.
		/// </summary>
		public static readonly VariableOverride<System.Collections.Generic.List<string>> IosAvailablePlans = LeanplumVariableSynchronizer.CreateVariableWithListString("Revenue.iOS Available Plans", new System.Collections.Generic.List<string>(new[] { "com.privaren.privaren.subscription30", "com.privaren.subscription.14.day.trial.365.2017", "com.privaren.privaren.subscriptionAll30", "com.privaren.subscription.14.day.trial.all.365.2017" }));
		public static readonly VariableOverride<int> IosPlansFreeTrialDuration = LeanplumVariableSynchronizer.CreateVariable("Revenue.iOS Plans Free Trial Duration", 14);
		public static readonly VariableOverride<bool> IosLocalizedPricing = LeanplumVariableSynchronizer.CreateVariable("Revenue.iOS Localized Prices", false);
		public static readonly VariableOverride<bool> FreeTrialEnabled = LeanplumVariableSynchronizer.CreateVariable("Revenue.Free Trial Enabled", false);
		public static readonly VariableOverride<bool> FreeGuitarCampaign = LeanplumVariableSynchronizer.CreateVariable("Revenue.Free Guitar Campaign", false);
		/// <summary>
		/// Pay2Play, OneLessonPay2Play and NoAdsPay2Play are separate flags, each defaulting to
		/// false.
		/// </summary>
		public static readonly VariableOverride<bool> Pay2Play = LeanplumVariableSynchronizer.CreateVariable("Revenue.Pay to Play", false);
		public static readonly VariableOverride<bool> OneLessonPay2Play = LeanplumVariableSynchronizer.CreateVariable("Revenue.One Lesson Pay to Play", false);
		public static readonly VariableOverride<bool> NoAdsPay2Play = LeanplumVariableSynchronizer.CreateVariable("Revenue.No Ads Pay to Play", false);
		public static readonly VariableOverride<bool> Paypal = LeanplumVariableSynchronizer.CreateVariable("Revenue.Paypal", false);
		public static readonly VariableOverride<bool> YearlyM = LeanplumVariableSynchronizer.CreateVariable("Revenue.YearlyMonthly", false);
		public static readonly VariableOverride<System.Collections.Generic.Dictionary<string, string>> LicensedContentInstruments = LeanplumVariableSynchronizer.CreateVariableWithDictionaryString("Revenue.LicensedContentInstruments", new System.Collections.Generic.Dictionary<string, string>{{ "0", "0" }});
	}

	public static class Misc
	{
		public static void Init()
		{
		}

		public static readonly VariableOverride<bool> WebSockets = LeanplumVariableSynchronizer.CreateVariable("Misc.Websocket", true);
		public static readonly VariableOverride<bool> TermsOfServiceScreen = LeanplumVariableSynchronizer.CreateVariable("Misc.Terms of Service Screen", true);
		public static readonly VariableOverride<bool> AttributionQuestion = LeanplumVariableSynchronizer.CreateVariable("Misc.Attribution Question", false);
	}

	public static class Voice
	{
		public static void Init()
		{
		}

		public static readonly VariableOverride<bool> AllowAccess = LeanplumVariableSynchronizer.CreateVariable("Voice.Allow Access", false);
		/// <summary>
		/// The only string-typed variable in this class; it defaults to "main".
		/// </summary>
		public static readonly VariableOverride<string> SyllabusVersion = LeanplumVariableSynchronizer.CreateVariable("Voice.Syllabus Version", "main");
	}
}
