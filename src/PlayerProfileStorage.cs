/*
 * Turns the profile state received as a Dictionary<string, object> into typed properties in one
 * constructor pass. Syllabus data and the social profile are wrapped in PlayerProfileDictionary
 * instances, so later edits go through its Set and GetNested methods. Subscription checks are
 * derived from SubscribedUntil and SubscribedInstrument, and ParsePremium depends on both having
 * been read first. Skill levels live under the levels entry of CurrentSyllabusData and feed the
 * master-level calculation. Reminder settings are replaced as whole ProfileSettings objects before
 * ProfileManager.Instance.SaveReminder is called.
 */
using System.Collections.Generic;
using UnityEngine;
using P31.API.Profile;


public class PlayerProfileStorage
{
    /// <summary>
    /// This is the key of the dictinary object in the profile.
    /// </summary>
    public const string SubscribedUntilKey = "subscribed-until"; 
    public const string SubscribedInstrumentKey = "subscribed_instrument";
    public const string NotValidatedPurchasesKey = "NotValidatedPurchases";

    public const string LevelKey = "levels";

    public const string fbProfileKey = "fb_profile";

    public const string isTeacherKey = "claims_teacher";
    public const string isStudentKey = "is_student";
    
    public const string settingsKey = "settings";
    public const string dailyReminderKey = "daily_reminder";
    public const string dailyReminderDaysKey = "days";
    public const string dailyReminderEnabledKey = "enabled";
    public const string OnboardingCompletedKey = "onboarding_completed";

    /// <summary>
    ///  This is the value that is possibly stored inside SubscribedUntilKey if the user 
    ///  has a non-expring subscription.
    /// </summary>
    public const string OngoingSubscriptionValue = "Indefinetly";
    public const string AllInstruments = "all";

    public PlayerProfileStorage(Dictionary<string, object> currentState)
    {
        this.Id = currentState.Get<string>("_id", false);
        this.Email = currentState.Get<string>("email", false);
        this.Username = currentState.Get<string>("username", true, string.Empty);
        this.FirstName = currentState.Get<string>("first_name", true);
        this.LastName = currentState.Get<string>("last_name", true);
        // currentSyllabus is used only as a fallback, when the state has no currentSyllabusData
        // entry.
        Instrument currentSyllabus = InstrumentEx.Parse(currentState.Get<string>("currentSyllabus", true));
        this.LastUsedInstrument = InstrumentEx.Parse(currentState.Get<string>("last_used_instrument", true));
        this.IsNotPublic = currentState.Get<bool>("notPublic", true, true);
        this.IsIosUpgradeSupported = currentState.Get<bool>("iosUpgradeSupported", true, false);
        var freeTrial = currentState.Get<string>("free_trial", true, string.Empty);
        // Any non-empty free_trial string counts as having had a free trial; only the empty
        // default gives false.
        if (freeTrial == string.Empty)
        {
            this.HadFreeTrial = false;
        }
        else
        {
            this.HadFreeTrial = true;
        }
        this.IsAdmin = currentState.Get<bool>("is_admin", true, false);

        var claimsTeacher = currentState.Get<System.Collections.Generic.Dictionary<string, object>>(isTeacherKey);
        string isTeacherVal = null;

        this.AnalyticsStarScoredSent = false;

        if (claimsTeacher != null)
        {
            isTeacherVal = claimsTeacher.Get<string>("answer");
        }
        // isTeacherVal stays null when there is no claims_teacher entry, and null, "none" or any
        // unrecognised answer all map to Ask.
        switch (isTeacherVal)
        {
            case "ignored":
                this.IsTeacher = TeacherStatus.Ignored;
                break;
            case "yes":
                this.IsTeacher = TeacherStatus.Yes;
                break;
            case "no":
                this.IsTeacher = TeacherStatus.No;
                break;
            case "none":
                // fallthrough
            default:
                this.IsTeacher = TeacherStatus.Ask;
                break;
        }
        this.IsStudent = currentState.Get<bool>(isStudentKey);
        this.TeacherId = currentState.Get<string>("tid");
        if (!string.IsNullOrEmpty(this.TeacherId))
        {
            object usr = currentState.Get<object> ("teacher_profile");
            // The loosely typed teacher_profile object is serialised to JSON text and deserialised
            // as TeacherProfile to get a typed copy; without a tid, TeacherProfile stays null.
            string str = Newtonsoft.Json.JsonConvert.SerializeObject (usr) ;
            this.TeacherProfile = Newtonsoft.Json.JsonConvert.DeserializeObject<TeacherProfile> (str) ;
        }

        // Created with true, so its Set calls and those of children obtained through GetNested
        // raise ProfileDirty; the merge below also raises it while the profile is being loaded.
        this.CurrentSyllabusData = new PlayerProfileDictionary(true);

        System.Collections.IDictionary oldSyllabusData = currentState.Get<System.Collections.IDictionary>("currentSyllabusData");
        if (oldSyllabusData != null)
        {
            this.CurrentSyllabusData.MergeWithExistingData(oldSyllabusData);
        }
        else
        {
            // Without stored syllabus data, the dictionary starts with only the syllabus entry,
            // holding the API string of the parsed current syllabus.
            this.CurrentSyllabusData["syllabus"] = currentSyllabus.ApiString();
        }

        this.SubscribedUntil = currentState.Get<string>(SubscribedUntilKey);
        this.SubscribedInstrument = currentState.Get<string>(SubscribedInstrumentKey, true, "guitar");

        var userData = currentState.Get<Dictionary<string, object>>(fbProfileKey);
        if (userData != null)
        {
            // Built without the user-profile flag, so changes to FbProfile do not raise
            // ProfileDirty.
            this.FbProfile = new PlayerProfileDictionary();
            this.FbProfile.MergeWithExistingData(userData);
        }
        else
        {
            this.FbProfile = null;
        }

        // Settings is always non-null, and it keeps the ProfileSettings defaults for anything the
        // state's settings entry does not supply.
        this.Settings = new ProfileSettings();
        var settings = currentState.Get<Dictionary<string, object>>(settingsKey);
        if (settings != null)
        {
            var re = settings.Get<Dictionary<string, object>>(dailyReminderKey);
            if (re != null)
            {
                var daysList = re.Get<List<object>>(dailyReminderDaysKey);
                if (daysList != null)
                {
                    int[] days = new int[daysList.Count];
                    for (int i = 0; i < daysList.Count; ++i)
                    {
                        // Each stored day element is converted to an int, falling back to 0 for an
                        // element that cannot be read.
                        days[i] = daysList[i].Get<int>(false, 0);
                    }
                    this.Settings.dailyReminderDays = days;
                }
                bool enabled = re.Get<bool>(dailyReminderEnabledKey, true, true);
                this.Settings.dailyReminderEnabled = enabled;
            }           
        }

        this.Group = currentState.Get<string>("group", true, "a");

        // This must stay after SubscribedUntil and SubscribedInstrument are assigned, because
        // ParsePremium calls HasPremium and builds PremiumPlan from SubscribedInstrument.
        this.ParsePremium(currentState);   
        
        var completedOncboardingInfo = currentState.Get<Dictionary<string, object>>(OnboardingCompletedKey);
        this.completedOnboarding = new Dictionary<Instrument, bool>();
        if (completedOncboardingInfo != null)
        {
            foreach(var kvp in completedOncboardingInfo)
            {
                // Add throws if two keys parse to the same Instrument, and the cast requires each
                // value to be a boxed bool; either exception escapes the constructor.
                this.completedOnboarding.Add(InstrumentEx.Parse(kvp.Key), (bool)(kvp.Value));
            }
        }

        // EnabledNotificationTopics stays null when the state has no notification_topics list;
        // null, empty and non-string entries are skipped.
        var topics = currentState.Get<List<object>> ("notification_topics"); 
        if (topics != null) 
        {
            EnabledNotificationTopics = new HashSet<string> ();	
            foreach (var topic in topics) 
            {
                var topicName = topic as string;
                if (!string.IsNullOrEmpty(topicName))
                {
                    EnabledNotificationTopics.Add (topicName);
                }
            }
        }

        this.DailyLessonStatus = currentState.Get<object>("daily_lesson_status", true);

        // The stored integer is cast straight to the enum, so a value with no named member is kept
        // as is.
        this.PushProviderStatus = (PushProviderStatuses)currentState.Get<int> ("push_status", true, 0);
    }

    public string Id { get; private set; }
    public string Email { get; private set; }
    public string Username { get; private set; }
    /// <summary>
    /// First name of the user. Can be empty.
    /// </summary>
    public string FirstName { get; set; }
    /// <summary>
    /// Last name of the user. Can be empty.
    /// </summary>
    public string LastName { get; set; }
    /// <summary>
    /// Used for parsing new messages to determine what instrument goals new messages will be parsed against
    /// </summary>         
    public Instrument LastUsedInstrument { get; private set; }
    /// <summary>
    /// This is the instrument that the user has purchased the Premium subscription for the last time.
    /// </summary>
    public string SubscribedInstrument { get; private set; }
    /// <summary>
    /// Is used when the user gets addressed as 'premium'.
    /// </summary>
    public string PremiumPlan { get; private set; }

    /// <summary>
    /// Access for the subscription plan
    /// </summary>
    public SubscriptionPlan Plan { get; private set; }

    public PlayerProfileDictionary CurrentSyllabusData { get; private set; }
    public PlayerProfileDictionary FbProfile { get; private set; }
    public string SubscribedUntil { get; private set; }
    public TeacherStatus IsTeacher { get; set; }
    public string TeacherId { get; private set; }
    public TeacherProfile TeacherProfile { get; private set; }
    public bool IsAdmin { get; private set; }
    public bool IsStudent { get; private set; }
    public bool IsNotPublic { get; private set; }
    public bool HadFreeTrial { get; private set; }
    public ProfileSettings Settings { get; private set; }

    /// <summary>
    /// This is the group that the user belongs inside an A/B test.
    /// </summary>
    public string Group { get; private set; }

    /// <summary>
    /// Defines if it is ok to save profile. 
    /// I.e. loading the profile from the cloud succeeded.
    /// </summary>
    public bool ReadyForSaving { get; set; }

    public bool AdWasShown { get; set; }

    /// <summary>
    /// To know whether we already sent out the star_scored event to analytics. 
    /// </summary>
    public bool AnalyticsStarScoredSent { get; set; }

    /// <summary>
    /// Stores notification topics the user has enabled.
    /// </summary>

	public HashSet<string> EnabledNotificationTopics { get; set; }

    public string DisplayName
    { 
        get
        {
            // Falls back to Username whenever FirstName is null or empty.
            return !string.IsNullOrEmpty (this.FirstName) ? this.FirstName : this.Username; // Return this.Username as may be empty when changed the FN
        }
    }

    object dailyLessonStatus;
    public object DailyLessonStatus
    {
        get { return dailyLessonStatus; }
        private set { dailyLessonStatus = value; }
    }

	private PushProviderStatuses pushStatus;

	public PushProviderStatuses PushProviderStatus
	{
		get { return this.pushStatus; }
		set { this.pushStatus = value; }
	}

    /// <summary>
    /// Set only by ParsePremium, from the subscription_type string; it selects the result of
    /// PremiumSubscriptionUpgradeRequired.
    /// </summary>
    enum SubscriptionTypes
    {
        NoSubscription,
        StripeSubscription,
        AdyenSubscription,
        IosSubscription,
        AndroidGooglePlaySubscription,
        GuitarBotsSubscription,
        GenericFreeTrial,
    }
    SubscriptionTypes SubscriptionType { get; set; }
    bool IsIosUpgradeSupported { get; set; }
    
    public enum UpgradeRequired
    {
        NotUpgradable,
        StandaloneUpgradable,
        EmailUpgradable,
        GuitarBotsContactSupport,
    }

    public enum TeacherStatus
    {
        Yes,
        No,
        Ask,
        Ignored,
    }

    /// <summary>
    /// A new instance starts with the reminder disabled and with days 2 and 5.
    /// </summary>
    public class ProfileSettings
    {
        public bool dailyReminderEnabled;
        public int[] dailyReminderDays = new int[] { 2, 5 };
    }

    public void UpdateUsername(string Username)
    {
        this.Username = Username;
    }

    public void UpdateMail(string Mail)
    {
        this.Email = Mail;
    }


    /// <summary>
    ///  Checks whether the player has a non-expring (aka Indefinetly) subscription.
    /// </summary>
    /// <returns><c>true</c> if the user has a non-expiring subscription, otherwise <c>false</c>.</returns>
    public bool HasIndefinetlyPremium()
    {
        // Only an exact match with OngoingSubscriptionValue counts; a dated subscription returns
        // false even while it is active.
        if (string.IsNullOrEmpty(this.SubscribedUntil))
        {
            return false;
        }
        return this.SubscribedUntil == OngoingSubscriptionValue;
    }

    /// <summary>
    ///  Checks whether the player has an active subscription, either indefinetly or paid.
    /// </summary>
    /// <returns><c>true</c> if the user has an active subscription, otherwise <c>false</c>.</returns>
    public bool HasPremium()
    {
        // Only null is rejected here; an empty string reaches the date parse below, fails it, and
        // returns false.
        if (this.SubscribedUntil == null)
        {
            return false;
        }
        // server will set this value for all the users who still have the All Instruments subscription.
        if (this.SubscribedUntil == OngoingSubscriptionValue)
        {
            return true;
        }
        System.DateTime subscribedUntil;
        // A parsed end date is compared with the current UTC time, so an end date one hour ago
        // gives false and an unparsable string also gives false.
        if (RalnoniaUtilities.TryParseDateUTC(this.SubscribedUntil, out subscribedUntil))
        {
            return RalnoniaUtilities.UTCNow() < subscribedUntil;
        }
        else
        {
            return false;
        }
    }

    public bool HasInstrumentPremium()
    {
        if (!HasPremium())
        {
            return false;
        }
        // An empty subscribed instrument is taken as a guitar subscription, so it grants premium
        // only while the current instrument is Guitar.
        if ((string.IsNullOrEmpty(this.SubscribedInstrument) && ProfileManager.CurrentInstrument == Instrument.Guitar))
        {
            return true;
        }
        if (this.SubscribedInstrument == AllInstruments)
        {
            return true;
        }
        // Otherwise the stored instrument must equal the current instrument's API string, for
        // example a subscription stored as "piano" matches only while that instrument is current.
        return this.SubscribedInstrument == ProfileManager.CurrentInstrument.ApiString();
    }

    public bool PendingPayment()
    {
        return false;
    }
    
    public bool GuitarBotsPurchaseable()
    {
        // Plan is null unless ParsePremium found a premium user with a subscription-plan entry and
        // CreateNew returned a plan; in that case the Plan.Id access throws here. Any plan id
        // containing "all" in any letter case returns false.
        return !this.Plan.Id.ToLower().Contains(AllInstruments);
    }
    
    public UpgradeRequired PremiumSubscriptionUpgradeRequired()
    {
        if (!this.PendingPayment())
        {
            return UpgradeRequired.NotUpgradable;
        }
        // Once a payment is pending, the stored subscription type picks the upgrade route; types
        // without a route give NotUpgradable.
        if (SubscriptionType == SubscriptionTypes.IosSubscription)
        {
            return UpgradeRequired.EmailUpgradable;
        }
        else if ((SubscriptionType == SubscriptionTypes.StripeSubscription) || (SubscriptionType == SubscriptionTypes.AdyenSubscription))
        {
            return UpgradeRequired.StandaloneUpgradable;
        }
        else if (SubscriptionType == SubscriptionTypes.GuitarBotsSubscription)
        {
            return UpgradeRequired.GuitarBotsContactSupport;
        }
        else
        {
            return UpgradeRequired.NotUpgradable;
        }

    }

    public bool IsFbLoggedInProfile()
    {
        // An email such as "NA_123" matches, while any address containing "@" does not; Email must
        // be non-null.
        return this.Email.StartsWith("NA_") && !this.Email.Contains("@"); // every other email contains the @ character
    }

    public bool HasFbProfile()
    {
        return this.FbProfile != null;
    }

    public void ClearMasterLevel()
    {
        // GetNested creates the levels entry if it is absent; zeroing all three skills makes
        // MasterLevel 0 and raises ProfileDirty through Set.
        var levels = this.CurrentSyllabusData.GetNested(PlayerProfileStorage.LevelKey);
        levels.Set("Knowledge", 0.0f);
        levels.Set("Lead", 0.0f);
        levels.Set("Rhythm", 0.0f);
    }

    public void UpdateSkillLevel(float level, string skillKey)
    {
		// GetNested returns null when levels holds a value that is neither a dictionary nor an
		// empty list, and the Get call on the next line then throws.
		PlayerProfileDictionary levels = this.CurrentSyllabusData.GetNested (PlayerProfileStorage.LevelKey);
        float currentSkillLevel = levels.Get(skillKey, 0.0f);
        // Levels only go up: a stored 3.5 with an incoming 2.0 keeps 3.5, while an incoming 4.0
        // replaces it.
        levels.Set(skillKey, Mathf.Max(currentSkillLevel, level));
    }

    public float GetSkillLevel(string skillKey)
    {
        PlayerProfileDictionary levels = this.CurrentSyllabusData.GetNested (PlayerProfileStorage.LevelKey);
        return levels.Get(skillKey, 0.0f);
    }

    public float MasterLevel
    { 
        get
		{ 
			PlayerProfileDictionary levels = this.CurrentSyllabusData.GetNested(PlayerProfileStorage.LevelKey);
            return GetMasterLevel(levels);
        }
    }


	
    public static float GetMasterLevel(PlayerProfileDictionary playerProfile)
    {
        // An empty levels dictionary gives 0 directly; otherwise any missing skill reads as 0
        // before the calculation.
        if (playerProfile.Count == 0)
        {
            return 0.0f;
        }
        float kl = playerProfile.Get("Knowledge", 0.0f);
        float ml = playerProfile.Get("Lead", 0.0f);
        float rl = playerProfile.Get("Rhythm", 0.0f);
        return CalcMasterLevel(kl, ml, rl);
    }

    public static float CalcMasterLevel(Dictionary<string, float> playerProfile)
    {
        if (playerProfile.Count == 0)
        {
            return 0.0f;
        }
        float knowledgeLevel;
        // TryGetValue sets the out value to 0 when the key is missing, so missing skills count as
        // 0.
        playerProfile.TryGetValue("Knowledge", out knowledgeLevel);
        float leadLevel;
        playerProfile.TryGetValue("Lead", out leadLevel);
        float rhythmLevel;
        playerProfile.TryGetValue("Rhythm", out rhythmLevel);
        return CalcMasterLevel(knowledgeLevel, leadLevel, rhythmLevel);
    }
    
    private static float CalcMasterLevel(float knowledge, float lead, float rhythm)
    {
        // For example, lead 4 and rhythm 2 give 3. When lead and rhythm average to 0, or when the
        // current instrument is Voice, the knowledge level is used instead.
        float avg = (lead + rhythm) / 2.0f;
        if (avg == 0.0f)
        {
            avg = knowledge;
        }
        else if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            avg = knowledge;	
        }

        return avg;
    }

    public void SaveReminder(int [] days)
    {
        // A new ProfileSettings object replaces the current one instead of changing it in place,
        // and it is assigned before ProfileManager.Instance.SaveReminder runs so the new values
        // are in place.
        ProfileSettings settings = new ProfileSettings();
        settings.dailyReminderDays = days;
        settings.dailyReminderEnabled = true; // Always enable daily reminder on save
        this.Settings = settings;
        ProfileManager.Instance.SaveReminder();
    }
    
    public void ToggleReminder(bool enabled)
    {
        ProfileSettings settings = new ProfileSettings();
        // The existing day array is carried over by reference and only the enabled flag changes.
        settings.dailyReminderDays = this.Settings.dailyReminderDays;
        settings.dailyReminderEnabled = enabled;
        this.Settings = settings;
        ProfileManager.Instance.SaveReminder();
    }

    void ParsePremium(Dictionary<string, object> currentState)
    {
        // The resets run first, so a user without premium ends with NoSubscription, an empty
        // PremiumPlan and a null Plan.
        SubscriptionType = SubscriptionTypes.NoSubscription;
        PremiumPlan = string.Empty;
        this.Plan = null;
        if (!this.HasPremium())
        {
            // skip premium parsing...
            return;
        }
        string subscriptionPlan = string.Empty;
        string subscriptionPlanKey = "subscription-plan";

        if (currentState.ContainsKey(subscriptionPlanKey))
        {
            string subscriptionPlanName = currentState.Get<string>(subscriptionPlanKey, false);
            // The plan caption is used only when CreateNew returns a plan; otherwise
            // subscriptionPlan stays empty.
            this.Plan = SubscriptionPlan.CreateNew(subscriptionPlanName);
            if (this.Plan != null)
            {
                subscriptionPlan = this.Plan.GetPlanCaption();
            }
        }

        if (currentState.ContainsKey("subscription_type"))
        {
            string ptype = currentState.Get<string>("subscription_type", false).ToLower();
            // The first check is a separate if, so a type string containing only the first
            // provider name keeps that type. Each later else-if branch overrides it, so a string
            // matching several names takes the type of the first match in that chain.
            if (ptype.Contains("stripe"))
            {
                SubscriptionType = SubscriptionTypes.StripeSubscription;
            }
            if (ptype.Contains("adyen"))
            {
                SubscriptionType = SubscriptionTypes.AdyenSubscription;
            }
            else if (ptype.Contains("ios"))
            {
                SubscriptionType = SubscriptionTypes.IosSubscription;
            }
            else if (ptype.Contains("googleplay"))
            {
                SubscriptionType = SubscriptionTypes.AndroidGooglePlaySubscription;
            }
            else if (ptype.Contains("guitarbots"))
            {
                SubscriptionType = SubscriptionTypes.GuitarBotsSubscription;
            }
            else if (ptype.Contains("free_trial"))
            {
                SubscriptionType = SubscriptionTypes.GenericFreeTrial;
            }
        }

        string instrumentString = string.Empty;
        if (!string.IsNullOrEmpty(this.SubscribedInstrument))
        {
            if (this.SubscribedInstrument == AllInstruments)
            {
                instrumentString = "All Instruments";
            }
            else
            {
                // Only the first character is upper-cased, so "piano" becomes "Piano" and the rest
                // of the string is kept as stored.
                instrumentString = char.ToUpper(this.SubscribedInstrument[0]) + this.SubscribedInstrument.Substring(1); // do not ToUpper the full instrument string
            }
        }
        // For example, "piano" with caption "Monthly" gives "Piano Monthly", "all" with it gives
        // "All Instruments Monthly", and "piano" without a caption leaves a trailing space, "Piano
        // ".
        string instrumentPostfix = string.IsNullOrEmpty(instrumentString) ? string.Empty : instrumentString + " ";
        instrumentPostfix = instrumentPostfix + (string.IsNullOrEmpty(subscriptionPlan) ? string.Empty : subscriptionPlan);
        this.PremiumPlan = instrumentPostfix;
    }


    private Dictionary<Instrument, bool> completedOnboarding = default(Dictionary<Instrument, bool>);

    public bool IsOnboardingCompleted(Instrument inst)
    {
        bool isCompleted = false;
        // An instrument with no entry counts as not completed.
        if(completedOnboarding.TryGetValue(inst, out isCompleted))
        {
            return isCompleted;
        }
        return false;
    }

    public void SetOnboardingCompleted(Instrument inst)
    {
        // Updates only the in-memory map and does not raise ProfileDirty.
        completedOnboarding[inst] = true;
    }

}
