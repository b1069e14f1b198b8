/// <summary>
/// Registry of feature settings grouped by area. Each field pairs a dotted key with a default. Keys
/// do not follow the C# names exactly ("DSP." for Dsp, "Misc.Websocket" for WebSockets,
/// "Revenue.YearlyMonthly" for YearlyM), so copy keys rather than derive them from member names.
/// </summary>
public static class VariableDeclarations
{
	public static readonly System.Collections.Generic.List<AeLeOce> AllVariables = new System.Collections.Generic.List<AeLeOce>();

	/// <summary>
	/// The nested Init methods are empty. Calling them only touches each group from this static
	/// constructor, in the order listed.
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
	/// The body only logs. Calling it still runs the static constructor first, so the logged count
	/// comes after every group has been touched.
	/// </summary>
	public static void Initialize()
	{
		UnityEngine.Debug.LogFormat("Initialized {0} variables", AllVariables.Count);
	}

	/// <summary>
	/// Only entries present in AllVariables are cleared. A setting missing from that list keeps its
	/// override.
	/// </summary>
	public static void Reset()
	{
		foreach (AeLeOce variable in AllVariables)
		{
			variable.ClearValueOverride();
		}
	}

	public static class Activation
	{
		public static void Init()
		{
		}

		public static readonly SNPVYfB<bool> DelayedSignup = XBVfYTf.KAPdQNf("Activation.Delayed Signup", false);
		public static readonly SNPVYfB<bool> EnhancedAutopause = XBVfYTf.KAPdQNf("Activation.Enhanced Autopause", false);
		/// <summary>
		/// Slots 0 to 5 only, each defaulting to an empty dictionary. Any other index is not a key,
		/// so the indexer throws KeyNotFoundException.
		/// </summary>
		public static readonly System.Collections.Generic.Dictionary<int, SNPVYfB<System.Collections.Generic.Dictionary<string, string>>> CarouselData = new System.Collections.Generic.Dictionary<int, SNPVYfB<System.Collections.Generic.Dictionary<string, string>>> {{ 0, XBVfYTf.ORbEcee("Activation.Carousel Data.0", new System.Collections.Generic.Dictionary<string, string>()) }, { 1, XBVfYTf.ORbEcee("Activation.Carousel Data.1", new System.Collections.Generic.Dictionary<string, string>()) }, { 2, XBVfYTf.ORbEcee("Activation.Carousel Data.2", new System.Collections.Generic.Dictionary<string, string>()) }, { 3, XBVfYTf.ORbEcee("Activation.Carousel Data.3", new System.Collections.Generic.Dictionary<string, string>()) }, { 4, XBVfYTf.ORbEcee("Activation.Carousel Data.4", new System.Collections.Generic.Dictionary<string, string>()) }, { 5, XBVfYTf.ORbEcee("Activation.Carousel Data.5", new System.Collections.Generic.Dictionary<string, string>()) } };
	}

	public static class Dsp
	{
		public static void Init()
		{
		}

		public static readonly SNPVYfB<bool> ImpulseResponseSending = XBVfYTf.KAPdQNf("DSP.Impulse Response Sending", false);
		public static readonly SNPVYfB<bool> MultithreadedEvaluation = XBVfYTf.KAPdQNf("DSP.Multithreaded Evaluation", true);
		public static readonly SNPVYfB<bool> DNNEvaluationForPiano = XBVfYTf.KAPdQNf("DSP.DNN Evaluation for Piano", true);
	}

	public static class Retention
	{
		public static void Init()
		{
		}

		public static readonly SNPVYfB<bool> UseStrummingRegionsAlways = XBVfYTf.KAPdQNf("Retention.Use Strumming Regions Always", false);
		public static readonly SNPVYfB<bool> StrummingRegionLabelsAbove = XBVfYTf.KAPdQNf("Retention.Strumming Region Labels Above", false);
		/// <summary>
		/// The key repeats the "Daily Lesson" segment; match it exactly.
		/// </summary>
		public static readonly SNPVYfB<bool> DailyLesson = XBVfYTf.KAPdQNf("Retention.Daily Lesson.Daily Lesson", false);
		public static readonly SNPVYfB<bool> PublicProfile = XBVfYTf.KAPdQNf("Retention.Public Profile", false);
		/// <summary>
		/// Chord chart, mastery and licensed-song keys carry an extra "Edu." or "Content." segment
		/// after "Retention.".
		/// </summary>
		public static readonly SNPVYfB<bool> ChordChart = XBVfYTf.KAPdQNf("Retention.Edu.Chord Chart", false);
		public static readonly SNPVYfB<int> ChordChartEvaluationMode = XBVfYTf.KDVQLNf("Retention.Edu.Chord Chart Evaluation Mode", 2);
		public static readonly SNPVYfB<bool> MasteryMode = XBVfYTf.KAPdQNf("Retention.Edu.Mastery Mode", false);
		public static readonly SNPVYfB<int> YouTubeTranscriptionChoicesMode = XBVfYTf.KDVQLNf("Retention.YouTube Transcription Choices Mode", 0);
		public static readonly SNPVYfB<bool> LicensedSongs = XBVfYTf.KAPdQNf("Retention.Content.Licensed Songs", false);
		public static readonly SNPVYfB<bool> AdaptiveMode = XBVfYTf.KAPdQNf("Retention.Adaptive gameplay main gameplay mode", false);
		public static readonly SNPVYfB<bool> GameplayRecording = XBVfYTf.KAPdQNf("Retention.Gameplay Recording", false);
	}

	public static class Engagement
	{
		/// <summary>
		/// Vocals is fixed at 15 and has no remote setting. The other four instruments give -1
		/// while their settings keep the default, and any instrument without a case always gives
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

		public static readonly SNPVYfB<bool> SongOverviewAndEndMenu = XBVfYTf.KAPdQNf("Engagement.Song Overview And End Menu", false);
		public static readonly SNPVYfB<bool> NewHomeScreen = XBVfYTf.KAPdQNf("Engagement.New Home Screen", false);
		public static readonly SNPVYfB<int> NewHomeScreenRowOrder = XBVfYTf.KDVQLNf("Engagement.New Home Screen Row Order", 0);
		public static readonly SNPVYfB<bool> GuidedLessonUnitMode = XBVfYTf.KAPdQNf("Engagement.Guided Lesson Unit Mode", false);
		public static readonly SNPVYfB<int> GuidedMissionGuitarUpToLevel = XBVfYTf.KDVQLNf("Engagement.Guided Mission Guitar Up To Level", -1);
		public static readonly SNPVYfB<int> GuidedMissionPianoUpToLevel = XBVfYTf.KDVQLNf("Engagement.Guided Mission Piano Up To Level", -1);
		public static readonly SNPVYfB<int> GuidedMissionUkuleleUpToLevel = XBVfYTf.KDVQLNf("Engagement.Guided Mission Ukulele Up To Level", -1);
		public static readonly SNPVYfB<int> GuidedMissionBassUpToLevel = XBVfYTf.KDVQLNf("Engagement.Guided Mission Bass Up To Level", -1);
	}

	public static class Revenue
	{
		public static void Init()
		{
		}

		public static readonly SNPVYfB<System.Collections.Generic.List<string>> IosAvailablePlans = XBVfYTf.ZZNQPRA("Revenue.iOS Available Plans", new System.Collections.Generic.List<string>(new[] { "com.privaren.privaren.subscription30", "com.privaren.subscription.14.day.trial.365.2017", "com.privaren.privaren.subscriptionAll30", "com.privaren.subscription.14.day.trial.all.365.2017" }));
		public static readonly SNPVYfB<int> IosPlansFreeTrialDuration = XBVfYTf.KDVQLNf("Revenue.iOS Plans Free Trial Duration", 14);
		public static readonly SNPVYfB<bool> IosLocalizedPricing = XBVfYTf.KAPdQNf("Revenue.iOS Localized Prices", false);
		public static readonly SNPVYfB<bool> FreeTrialEnabled = XBVfYTf.KAPdQNf("Revenue.Free Trial Enabled", false);
		public static readonly SNPVYfB<bool> FreeGuitarCampaign = XBVfYTf.KAPdQNf("Revenue.Free Guitar Campaign", false);
		public static readonly SNPVYfB<bool> Pay2Play = XBVfYTf.KAPdQNf("Revenue.Pay to Play", false);
		public static readonly SNPVYfB<bool> OneLessonPay2Play = XBVfYTf.KAPdQNf("Revenue.One Lesson Pay to Play", false);
		public static readonly SNPVYfB<bool> NoAdsPay2Play = XBVfYTf.KAPdQNf("Revenue.No Ads Pay to Play", false);
		public static readonly SNPVYfB<bool> Paypal = XBVfYTf.KAPdQNf("Revenue.Paypal", false);
		public static readonly SNPVYfB<bool> YearlyM = XBVfYTf.KAPdQNf("Revenue.YearlyMonthly", false);
		/// <summary>
		/// The default is a single "0" to "0" pair, not an empty dictionary.
		/// </summary>
		public static readonly SNPVYfB<System.Collections.Generic.Dictionary<string, string>> LicensedContentInstruments = XBVfYTf.ORbEcee("Revenue.LicensedContentInstruments", new System.Collections.Generic.Dictionary<string, string>{{ "0", "0" }});
	}

	public static class Misc
	{
		public static void Init()
		{
		}

		public static readonly SNPVYfB<bool> WebSockets = XBVfYTf.KAPdQNf("Misc.Websocket", true);
		public static readonly SNPVYfB<bool> TermsOfServiceScreen = XBVfYTf.KAPdQNf("Misc.Terms of Service Screen", true);
		public static readonly SNPVYfB<bool> AttributionQuestion = XBVfYTf.KAPdQNf("Misc.Attribution Question", false);
	}

	public static class Voice
	{
		public static void Init()
		{
		}

		public static readonly SNPVYfB<bool> AllowAccess = XBVfYTf.KAPdQNf("Voice.Allow Access", false);
		public static readonly SNPVYfB<string> SyllabusVersion = XBVfYTf.GBcOHbf("Voice.Syllabus Version", "main");
	}
}
