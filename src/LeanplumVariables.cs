/*
 * Declares the app's remote Leanplum variables, each with a dotted name and a local default,
 * grouped in nested static classes. Each variable is built through a LeanplumHelper factory that
 * reads its value from Vars. That happens only when its group's static fields are initialized. The
 * outer static constructor calls the empty Initialize of several groups, and LeanplumHelper.Start
 * calls Initialize on the outer class before starting the SDK. Reset walks AllVariables and clears
 * each entry's value override.
 */
using System;
using System.Collections.Generic;

public static class LeanplumVariables
{
    /// <summary>
    /// Set by its field initializer before the static constructor body runs, so the list exists
    /// before any group is touched.
    /// </summary>
    public readonly static List<VariableBase> AllVariables = new List<VariableBase>();

    /// <summary>
    /// Each call refers to one nested group. Its variables come from that group's static field
    /// initializers, which the runtime runs no later than the first read of one of those fields.
    /// </summary>
    static LeanplumVariables()
    {
        Activation.Initialize();
        Content.Initialize();
        DSP.Initialize();
        Retention.Initialize();
        Revenue.Initialize();
        Misc.Initialize();
        Voice.Initialize();
    }

    public static void Initialize()
    {
        // The first call here triggers the static constructor above; later calls only log the
        // current count again.
        UnityEngine.Debug.LogFormat("Initialized {0} variables", AllVariables.Count);
    }

    public static void Reset()
    {
        // Keeps every variable in the list and only clears its override; an empty list makes this
        // a no-op.
        foreach (var v in AllVariables)
        {
            v.ClearValueOverride();
        }
    }

    public static class Activation
    {
        public static void Initialize() { }

        /// <summary>
        /// Names start with the group name and a dot. All five Activation flags default to false.
        /// </summary>
        public static readonly Variable<bool> DelayedSignup = LeanplumHelper.VariableBool("Activation.Delayed Signup", false);

        
        public static readonly Variable<bool> DynamicOnboarding = LeanplumHelper.VariableBool("Activation.Dynamic Onboarding", false);

        
        public static readonly Variable<bool> EnhancedAutopause = LeanplumHelper.VariableBool("Activation.Enhanced Autopause", false);

        
        public static readonly Variable<bool> PianoHandPosition = LeanplumHelper.VariableBool("Activation.Piano Hand Position Indicator", false);

        
        public static readonly Variable<bool> SyllabusOnboarding = LeanplumHelper.VariableBool("Activation.Onboarding from syllabus", false);

        
        /// <summary>
        /// Six separate dictionary variables keyed 0 to 5. Each name ends in its key, and each
        /// defaults to an empty dictionary. Indexing with any other key throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<int, Variable<Dictionary<string, string>>> CarouselData = new Dictionary<int, Variable<Dictionary<string, string>>>() {
            { 0, LeanplumHelper.VariableDictString("Activation.Carousel Data.0", new Dictionary<string, string>()) },
            { 1, LeanplumHelper.VariableDictString("Activation.Carousel Data.1", new Dictionary<string, string>()) },
            { 2, LeanplumHelper.VariableDictString("Activation.Carousel Data.2", new Dictionary<string, string>()) },
            { 3, LeanplumHelper.VariableDictString("Activation.Carousel Data.3", new Dictionary<string, string>()) },
            { 4, LeanplumHelper.VariableDictString("Activation.Carousel Data.4", new Dictionary<string, string>()) },
            { 5, LeanplumHelper.VariableDictString("Activation.Carousel Data.5", new Dictionary<string, string>()) }
        };
    }

    public static class Content
    {
        public static void Initialize() { }

        public static readonly Variable<int> YouTubeTranscriptionChoicesMode = LeanplumHelper.VariableInt("Content.YouTube Transcription Choices Mode", 0);
    }

    public static class DSP
    {
        public static void Initialize() { }

        public static readonly Variable<bool> ImpulseResponseSending = LeanplumHelper.VariableBool("DSP.Impulse Response Sending", false);

        
        /// <summary>
        /// This flag and the one below default to true, unlike ImpulseResponseSending.
        /// </summary>
        public static readonly Variable<bool> MultithreadedEvaluation = LeanplumHelper.VariableBool("DSP.Multithreaded Evaluation", true);

        
        public static readonly Variable<bool> DNNEvaluationForPiano = LeanplumHelper.VariableBool("DSP.DNN Evaluation for Piano", true);
    }

    public static class Retention
    {
        public static void Initialize() { }

        public static readonly Variable<bool> UseStrummingRegionsAlways = LeanplumHelper.VariableBool("Retention.Use Strumming Regions Always", false);

        
        public static readonly Variable<bool> StrummingRegionLabelsAbove = LeanplumHelper.VariableBool("Retention.Strumming Region Labels Above", false);

        
        /// <summary>
        /// The two Daily Lesson names carry an extra dotted level, so names do not always mirror
        /// the class nesting.
        /// </summary>
        public static readonly Variable<bool> DailyLesson = LeanplumHelper.VariableBool("Retention.Daily Lesson.Daily Lesson", false);

        
        public static readonly Variable<bool> DLSummaryScreen = LeanplumHelper.VariableBool("Retention.Daily Lesson.Summary Screen", false);

        
        public static readonly Variable<bool> PublicProfile = LeanplumHelper.VariableBool("Retention.Public Profile", false);

        
        public static readonly Variable<bool> PracticeModeImprovements = LeanplumHelper.VariableBool("Retention.Edu.Practice Mode Improvements", false);

        
        /// <summary>
        /// The default maps the API string of each of the four instruments to an empty string.
        /// ApiString is evaluated once, when Retention's fields are initialized.
        /// </summary>
        public static readonly Variable<Dictionary<string, string>> PracticeModeVideo = LeanplumHelper.VariableDictString("Retention.Edu.Practice Mode Video", new Dictionary<string, string>
        {
            { Instrument.Guitar.ApiString(), string.Empty },
            { Instrument.Piano.ApiString(), string.Empty },
            { Instrument.Ukulele.ApiString(), string.Empty },
            { Instrument.Bass.ApiString(), string.Empty }
        });

        
        public static readonly Variable<bool> ChordChart = LeanplumHelper.VariableBool("Retention.Edu.Chord Chart", false);

        
        public static readonly Variable<int> ChordChartEvaluationMode = LeanplumHelper.VariableInt("Retention.Edu.Chord Chart Evaluation Mode", 2);

        
        public static readonly Variable<bool> ActiveWeeks = LeanplumHelper.VariableBool("Retention.Edu.Active Weeks", false);

        
        public static readonly Variable<bool> MasteryMode = LeanplumHelper.VariableBool("Retention.Edu.Mastery Mode", false);

        
        public static readonly Variable<bool> YouTubeImportInSongCreator = LeanplumHelper.VariableBool("Retention.YouTube.Import In Song Creator", true);

        
        public static readonly Variable<bool> GlobalSongSearch = LeanplumHelper.VariableBool("Retention.Global Song Search", false);

        
        public static readonly Variable<int> YouTubeTranscriptionChoicesMode = LeanplumHelper.VariableInt("Retention.YouTube Transcription Choices Mode", 0);

        
        public static readonly Variable<bool> LicensedSongs = LeanplumHelper.VariableBool("Retention.Content.Licensed Songs", false);
    }

    /// <summary>
    /// The outer static constructor does not call this Initialize. This group's variable is created
    /// no later than the first read of SongOverviewAndEndMenu.
    /// </summary>
    public static class Engagement
    {
        public static void Initialize() { }

        public static readonly Variable<bool> SongOverviewAndEndMenu = LeanplumHelper.VariableBool("Engagement.Song Overview And End Menu", false);
    }

    public static class Revenue
    {
        public static void Initialize() { }

        
        /// <summary>
        /// Static fields initialize in textual order, so this default must stay above
        /// IosAvailablePlans. Moved below it, the default would still be null when that variable is
        /// created.
        /// </summary>
        static readonly List<string> _defaultIosAvailablePlans = new List<string>(new[]
        {
            "com.privaren.privaren.subscription30",
            "com.privaren.privaren.subscription366.2016.1",
            "com.privaren.privaren.subscriptionAll30",
            "com.privaren.privaren.subscriptionAll366.2016.1"
        });
        public static readonly Variable<List<string>> IosAvailablePlans = LeanplumHelper.VariableList("Revenue.iOS Available Plans", _defaultIosAvailablePlans);

        
        public static readonly Variable<int> IosPlansFreeTrialDuration = LeanplumHelper.VariableInt("Revenue.iOS Plans Free Trial Duration", 30);

        
        public static readonly Variable<bool> FreeTrialEnabled = LeanplumHelper.VariableBool("Revenue.Free Trial Enabled", false);

        
        public static readonly Variable<bool> IosLocalizedPricing = LeanplumHelper.VariableBool("Revenue.iOS Localized Prices", false);

        
        public static readonly Variable<bool> Paypal = LeanplumHelper.VariableBool("Revenue.Paypal", false);

        
        public static readonly Variable<bool> YearlyM = LeanplumHelper.VariableBool("Revenue.YearlyMonthly", false);

        
        /// <summary>
        /// The same ordering rule applies: this must stay declared before
        /// LicensedContentInstruments. Its default holds one entry mapping key "0" to "0".
        /// </summary>
        private static Dictionary<string, string> _defaultLicensedContentInstruments = new Dictionary<string, string> {
            { "0", "0" }
        };

        public static readonly Variable<Dictionary<string, string>> LicensedContentInstruments = LeanplumHelper.VariableDictString("Revenue.LicensedContentInstruments", _defaultLicensedContentInstruments);
    }

    public static class Misc
    {
        public static void Initialize() { }

        
        /// <summary>
        /// WebSockets and TermsOfServiceScreen default to true, and AttributionQuestion defaults to
        /// false.
        /// </summary>
        public static readonly Variable<bool> WebSockets = LeanplumHelper.VariableBool("Misc.Websocket", true);

        
        public static readonly Variable<bool> TermsOfServiceScreen = LeanplumHelper.VariableBool("Misc.Terms of Service Screen", true);

        
        public static readonly Variable<bool> AttributionQuestion = LeanplumHelper.VariableBool("Misc.Attribution Question", false);
    }

    public static class Voice
    {
        public static void Initialize() { }

        
        /// <summary>
        /// Defaults to false, so access stays off unless a remote value turns it on.
        /// </summary>
        public static readonly Variable<bool> AllowAccess = LeanplumHelper.VariableBool("Voice.Allow Access", false);
    }
}
