/*
 * Builds an in-memory user profile from a loosely typed string-keyed dictionary, reading scalar
 * fields, teacher and Facebook data, reminder settings, onboarding flags, notification topics,
 * preferences and subscription in the constructor. Syllabus progress lives in CurrentSyllabusData,
 * a ProfileDictionary flagged as part of the user profile, whose nested "levels" dictionary holds
 * Knowledge, Lead and Rhythm values. The instance level accessors fetch it through GetD, which
 * creates it empty when missing. The master level combines the three values, using
 * ProfileManager.CurrentInstrument unless an instrument is passed in. Reminder changes replace the
 * Settings object and then call ProfileManager.Instance.SaveReminder.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Newtonsoft.Json;

public class UserProfile
{
	/// <summary>
	/// Levels looks up keys by WhichLevel member names, so those names must equal these strings for
	/// both to read the same entries.
	/// </summary>
	const string LEVEL_KEY_KNOWLEDGE = "Knowledge";
	const string LEVEL_KEY_LEAD = "Lead";
	const string LEVEL_KEY_RHYTHM = "Rhythm";

	public const string SignupTimeKey = "signup_time";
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

	public const string AllInstruments = "all";

	/// <summary>
	/// Filled only in the constructor and by SetOnboardingCompleted; an instrument missing from the
	/// map counts as not completed.
	/// </summary>
	Dictionary<Instrument, bool> onboardingCompletedInstruments;

	public UserProfile(Dictionary<string, object> dict)
	{
		Id = dict.Get<string>("_id");
		Email = dict.Get<string>("email");
		Username = dict.Get<string>("username", true, String.Empty);
		FirstName = dict.Get<string>("first_name", true);
		LastName = dict.Get<string>("last_name", true);

		Instrument instrument = InstrumentEx.Parse(dict.Get<string>("currentSyllabus", true));
		LastUsedInstrument = InstrumentEx.Parse(dict.Get<string>("last_used_instrument", true));

		IsNotPublic = dict.Get<bool>("notPublic", true, true);
		IsDummyUser = dict.Get<bool>("dummy", true, false);
		IsAdmin = dict.Get<bool>("is_admin", true, false);

		var isTeacherDict = dict.Get<Dictionary<string, object>>(isTeacherKey, true);

		string claimsTeacher = null;

		AnalyticsStarScoredSent = false;

		if (isTeacherDict != null)
		{
			claimsTeacher = isTeacherDict.Get<string>("answer", true);
		}

		// A null answer, meaning no claims_teacher entry, and any unrecognised string both fall
		// through to Ask.
		switch (claimsTeacher)
		{
			case "ignored":
				IsTeacher = YesNo.Ignored;
				break;
			case "yes":
				IsTeacher = YesNo.Yes;
				break;
			case "no":
				IsTeacher = YesNo.No;
				break;
			case "none":
			default:
				IsTeacher = YesNo.Ask;
				break;
		}

		IsStudent = dict.Get<bool>(isStudentKey, true, false);
		TeacherId = dict.Get<string>("tid", true);

		if (!string.IsNullOrEmpty(TeacherId))
		{
			// The raw teacher object is serialised back to JSON and deserialised again, turning
			// whatever shape Get returned into a TeacherProfile; without a tid, TeacherProfile
			// stays null.
			var teacherDict = dict.Get<object>("teacher_profile", true);
			string profileJson = JsonConvert.SerializeObject(teacherDict);
			TeacherProfile = JsonConvert.DeserializeObject<TeacherProfile>(profileJson);
		}

		// Passing true makes later Set* calls on this dictionary, and on children reached through
		// GetD, raise ProfileManager.ProfileDirty.
		CurrentSyllabusData = new ProfileDictionary(true);
		var dictSyl = dict.Get<System.Collections.IDictionary>("currentSyllabusData", true);

		if (dictSyl != null)
		{
			CurrentSyllabusData.MergeIn(dictSyl);
		}
		else
		{
			// Written through the indexer, so this default does not raise the dirty flag; the
			// instrument comes from the "currentSyllabus" value parsed above.
			CurrentSyllabusData["syllabus"] = InstrumentEx.ApiString(instrument);
		}

		SignupTime = dict.Get<DateTime>(SignupTimeKey);

		var fbDict = dict.Get<Dictionary<string, object>>(fbProfileKey, true);

		if (fbDict != null)
		{
			// FbProfile is built with the default constructor, so edits to it never mark the
			// profile dirty; IsFbProfileClaimed treats a null FbProfile as unclaimed.
			FbProfile = new ProfileDictionary();
			FbProfile.MergeIn(fbDict);
		}
		else
		{
			FbProfile = null;
		}

		// Starts from the ReminderSettings defaults; days and enabled change only when the nested
		// settings and daily_reminder dictionaries are present.
		Settings = new ReminderSettings();
		var settingsDict = dict.Get<Dictionary<string, object>>(settingsKey, true);
		if (settingsDict != null)
		{
			var reminderDict = settingsDict.Get<Dictionary<string, object>>(dailyReminderKey, true);
			if (reminderDict != null)
			{
				var daysAsArrayList = reminderDict.Get<List<object>>(dailyReminderDaysKey, true);
				if (daysAsArrayList != null)
				{
					var daysAsIntArray = new int[daysAsArrayList.Count];
					for (int i = 0; i < daysAsArrayList.Count; i++)
					{
						daysAsIntArray[i] = daysAsArrayList[i].Get<int>(false, 0);
					}
					Settings.dailyReminderDays = daysAsIntArray;
				}
				var enabled = reminderDict.Get<bool>(dailyReminderEnabledKey, true, true);
				Settings.dailyReminderEnabled = enabled;
			}
		}

		Group = dict.Get<string>("group", true, "a");

		var onboardingDict = dict.Get<Dictionary<string, object>>(OnboardingCompletedKey, true);
		onboardingCompletedInstruments = new Dictionary<Instrument, bool>();
		if (onboardingDict != null)
		{
			foreach (var entry in onboardingDict)
			{
				// Keys are parsed into Instrument values, so Add throws if two keys parse to the
				// same instrument; each value must be a boxed bool for the cast.
				onboardingCompletedInstruments.Add(InstrumentEx.Parse(entry.Key), (bool)entry.Value);
			}
		}

		var notificationTopicsList = dict.Get<List<object>>("notification_topics", true);
		// EnabledNotificationTopics stays null when the list is missing but becomes an empty set
		// when the list is present and empty; null, non-string and empty entries are dropped, and
		// duplicates collapse in the set.
		if (notificationTopicsList != null)
		{
			EnabledNotificationTopics = new HashSet<string>();
			foreach (var entry in notificationTopicsList)
			{
				var topicName = entry as string;
				if (!string.IsNullOrEmpty(topicName))
				{
					EnabledNotificationTopics.Add(topicName);
				}
			}
		}

		// Runs after Username has been read, so a dummy account without a name is shown as "Me".
		if (string.IsNullOrEmpty(Username) && IsDummyUser)
		{
			SetUserName("Me");
		}

		DailyLessonStatus = dict.Get<object>("daily_lesson_status", true);

		var dictPref = dict.Get<Dictionary<string, object>>("preferences", true, new Dictionary<string, object>());
		Preferences.Init(dictPref);

		// LoadDict receives the whole top-level dictionary rather than a nested entry.
		Subscription = new Subscription();
		Subscription.LoadDict(dict);

	}

	public string Id { get; private set; }
	public string Email { get; private set; }
	public string Username { get; private set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }
	public string Group { get; private set; }
	public string SubscribedInstrument { get; private set; }
	public string TeacherId { get; private set; }
	public string PremiumPlan {get; private set; }
	public string SubscribedUntil { get; private set; }
	public string PaymentIncident { get; private set; }
	public SubscriptionPlan Plan { get; private set; }
	public YesNo IsTeacher { get; set; }
	public DateTime SignupTime { get; private set; }
	public Instrument LastUsedInstrument { get; private set; }
	public Subscription Subscription { get; private set; }
	public TeacherProfile TeacherProfile { get; private set; }
	public ReminderSettings Settings { get; private set; }
	public ProfileDictionary FbProfile { get; private set;}
	public ProfileDictionary CurrentSyllabusData { get; private set; } // it's not named currentMode because it has other stuff in there as well
	public HashSet<string> EnabledNotificationTopics { get; set; } // topics the user wants to be notified about
	public bool IsAdmin { get; private set; }
	public bool IsStudent { get; private set; }
	public bool IsNotPublic { get; private set; }
	public bool IsDummyUser { get; private set; }
	public bool HadFreeTrial { get; private set; }

	public bool ReadyForSaving { get; set; }

	public bool AdWasShown { get; set; }
	public bool AnalyticsStarScoredSent { get; set; }

	public string DisplayName {
		// Falls back to Username when FirstName is null or empty.
		get {
			if (!string.IsNullOrEmpty (FirstName))
				return FirstName;
			else
				return Username;
		}
	}

    public object DailyLessonStatus { get; private set; }

	/// <summary>
	/// Gets the knowledge/lead/rhythm levels in the syllabus the user is currently on
	/// </summary>
	public Dictionary<WhichLevel, float> Levels
	{
		// Builds a new dictionary on each read, with one entry per WhichLevel member looked up by
		// its name; a missing level reads as 0.
		get
		{
			var dict = new Dictionary<WhichLevel, float>();
			foreach(var whichLevel in Enum.GetValues(typeof(WhichLevel)))
			{
				dict.Add((WhichLevel)whichLevel, current_syllabus_level(whichLevel.ToString()));
			}
			return dict;
		}
	}

	public void SetUserName(string newUserName)
	{
		Username = newUserName;
	}

	public void UpdateEmail(string email)
	{
		Email = email;
	}

	public bool HasEmailSentinel()
	{
		return Email.StartsWith("NA_") && Email.Contains("@") == false;
	}

	public bool IsFbProfileClaimed()
	{
		return FbProfile != null;
	}

	public void SetCurrentSyllabusLevelsToZero()
	{
		// GetD copies CurrentSyllabusData's true flag onto the "levels" child, so these SetFloat
		// calls mark the profile dirty; GetD also creates "levels" if it is missing.
		var levelsDict = CurrentSyllabusData.GetD(LevelKey);

		levelsDict.SetFloat(LEVEL_KEY_KNOWLEDGE, 0.0f);
		levelsDict.SetFloat(LEVEL_KEY_LEAD, 0.0f);
		levelsDict.SetFloat(LEVEL_KEY_RHYTHM, 0.0f);
	}

	/// <summary>
	/// Raises the given level in the levels dictionary to at least levelXp.
	/// </summary>
	public void MaxCurrentSyllabusLevelXp(float levelXp, string levelXPKey)
	{
		// Never lowers a level: a stored 3.5 stays against a levelXp of 2, and becomes 5 for a
		// levelXp of 5. A missing key reads as 0.
		var levelsDict2 = CurrentSyllabusData.GetD(LevelKey);
		float currentKL2 = levelsDict2.GetFloat(levelXPKey, 0.0f);
		levelsDict2.SetFloat(levelXPKey, Mathf.Max(currentKL2, levelXp));
	}
	
	public float current_syllabus_level(string levelXPKey)
	{
		var levelsDict2 = CurrentSyllabusData.GetD(LevelKey);

		float currentKL3 = levelsDict2.GetFloat(levelXPKey, 0.0f);
		return currentKL3;
	}

	public float MasterLevel
	{
		get
		{
			var levelsDict = CurrentSyllabusData.GetD(LevelKey);
			return MasterLevelFromLevels(levelsDict);
		}
	}

	public float HighestPathLevel
	{
		get
		{
			var levelsDict = CurrentSyllabusData.GetD(LevelKey);
			// An empty "levels" dictionary returns 0 before any key is read.
			if (levelsDict.Count == 0)
			{
				return 0f;
			}
			float knowledge = levelsDict.GetFloat(LEVEL_KEY_KNOWLEDGE, 0.0f);
			float lead = levelsDict.GetFloat(LEVEL_KEY_LEAD, 0.0f);
			float rhythm = levelsDict.GetFloat(LEVEL_KEY_RHYTHM, 0.0f);
			return Math.Max(knowledge, Math.Max(lead, rhythm));
		}
	}

	public string HighestPathLevelString
	{
		get
		{
			var levelsDict = CurrentSyllabusData.GetD(LevelKey);
			if (levelsDict.Count == 0)
			{
				// With no levels stored, Lead is reported. On a tie Knowledge wins, then Lead:
				// levels 4, 4, 2 give "Knowledge".
				return LEVEL_KEY_LEAD;
			}
			float knowledge = levelsDict.GetFloat(LEVEL_KEY_KNOWLEDGE, 0.0f);
			float lead = levelsDict.GetFloat(LEVEL_KEY_LEAD, 0.0f);
			float rhythm = levelsDict.GetFloat(LEVEL_KEY_RHYTHM, 0.0f);
			float highest = Math.Max(knowledge, Math.Max(lead, rhythm));
			if (highest == knowledge)
			{
				return LEVEL_KEY_KNOWLEDGE;
			}
			if (highest == lead)
			{
				return LEVEL_KEY_LEAD;
			}
			return LEVEL_KEY_RHYTHM;
		}
	}

	public static float MasterLevelFromLevels(ProfileDictionary levelsDict)
	{
		if (levelsDict.Count == 0)
		{
			return 0f;
		}
		float knowledge = levelsDict.GetFloat(LEVEL_KEY_KNOWLEDGE, 0.0f);
		float lead = levelsDict.GetFloat(LEVEL_KEY_LEAD, 0.0f);
		float rhythm = levelsDict.GetFloat(LEVEL_KEY_RHYTHM, 0.0f);
		return MasterLevelForCurrentInstrument(knowledge, lead, rhythm);
	}

	public static float MasterLevelFromDict(Dictionary<string, float> levelsDict)
	{
		if (levelsDict.Count == 0)
		{
			return 0f;
		}
		float knowledge;
		// TryGetValue leaves a missing level at 0, the same default GetFloat uses in
		// MasterLevelFromLevels.
		levelsDict.TryGetValue(LEVEL_KEY_KNOWLEDGE, out knowledge);
		float lead;
		levelsDict.TryGetValue(LEVEL_KEY_LEAD, out lead);
		float rhythm;
		levelsDict.TryGetValue(LEVEL_KEY_RHYTHM, out rhythm);
		return MasterLevelForCurrentInstrument(knowledge, lead, rhythm);
	}

	static float MasterLevelForCurrentInstrument(float kl, float ll, float rl)
	{
		return CalculateMasterLevel(kl, ll, rl, ProfileManager.CurrentInstrument);
	}

	/// <summary>
	/// Uses the average of lead and rhythm; only when that average is exactly 0 does knowledge take
	/// over, and on Bass a nonzero average is replaced by rhythm alone. Examples: kl 4, ll 0, rl 0
	/// gives 4; ll 2, rl 6 gives 4, or 6 on Bass; on Bass, ll 2 and rl 0 give 0, because the
	/// average 1 is nonzero.
	/// </summary>
	public static float CalculateMasterLevel(float kl, float ll, float rl, Instrument instrument) {
		float level = (ll + rl) / 2f;
		if (level == 0f)
		{
			level = kl;
		}
		else if (instrument == Instrument.Bass)
		{
			level = rl;
		}
		return level;
	}

	public void SetDailyReminder(int[] days)
	{
		// A new ReminderSettings object replaces the old one rather than changing it, then
		// SaveReminder is called; setting days this way always turns the reminder on.
		var newSettings = new ReminderSettings();
		newSettings.dailyReminderDays = days;
		newSettings.dailyReminderEnabled = true;
		Settings = newSettings;

		ProfileManager.Instance.SaveReminder();
	}

	public void SetDailyReminderEnabled(bool enabled)
	{
		var newSettings = new ReminderSettings();
		// Keeps the current days and changes only the enabled flag.
		newSettings.dailyReminderDays = Settings.dailyReminderDays;
		newSettings.dailyReminderEnabled = enabled;
		Settings = newSettings;

		ProfileManager.Instance.SaveReminder();
	}

	public bool GetOnboardingCompleted(Instrument instrument)
	{
		bool onboardingCompleted;
		if (onboardingCompletedInstruments.TryGetValue(instrument, out onboardingCompleted))
		{
			return onboardingCompleted;
		}
		return false;
	}

	public void SetOnboardingCompleted(Instrument instrument)
	{
		// Changes only the in-memory map; nothing here saves it or raises the dirty flag.
		onboardingCompletedInstruments[instrument] = true;
	}

	public class ReminderSettings
	{
		public bool dailyReminderEnabled = false;
		/// <summary>
		/// These days stay in use unless the profile dictionary supplies its own list.
		/// </summary>
		public int[] dailyReminderDays = new[] { 2, 5 };
	}

	public enum YesNo
	{
		Yes = 0,
		No = 1,
		Ask = 2,
		Ignored = 3,
	}
}
