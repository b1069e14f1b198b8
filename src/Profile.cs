using System.Collections;
using System.Collections.Generic;
using MusicRepresentations;
using Newtonsoft.Json;

/// <summary>
/// The signed-in player's profile as the server's /profile answer gives it (parsed by ProfileManager).
/// </summary>
public partial class Profile
{
    /// <summary>The player's answer to "Are you a teacher?" (the profile's claims_teacher.answer).</summary>
    public enum ClaimsTeacherResult
    {
        Ask,
        Yes,
        No,
        Ignored,
    }

    /// <summary>The daily reminder settings (settings.daily_reminder).</summary>
    public class ProfileSettings
    {
        public bool dailyReminderEnabled;
        public int[] dailyReminderDays = new int[0];
    }

    private readonly HashSet<Instrument> onboardingCompleted = new HashSet<Instrument>();
    private readonly bool facebookLinked;

    public Profile(Dictionary<string, object> json)
    {
        Id = json.Get<string>("_id");
        Group = json.Get<string>("group", true, null);
        IsDummyUser = json.Get<bool>("dummy", true, false);
        IsAdmin = json.Get<bool>("is_admin", true, false);
        LastUsedInstrument = InstrumentEx.Parse(json.Get<string>("last_used_instrument", true, null));
        DailyLessonStatus = json.Get<object>("daily_lesson_status", true, null);

        Email = json.Get<string>("email", true, string.Empty) ?? string.Empty;
        Username = json.Get<string>("username", true, string.Empty) ?? string.Empty;
        FirstName = json.Get<string>("first_name", true, null);
        LastName = json.Get<string>("last_name", true, null);
        // A missing "notPublic" counts as not public.
        IsNotPublic = json.Get<bool>("notPublic", true, true);
        IsStudent = json.Get<bool>("is_student", true, false);
        // Any non-empty free_trial value means a trial was had.
        HadFreeTrial = !string.IsNullOrEmpty(json.Get<string>("free_trial", true, null));
        facebookLinked = json.Get<Dictionary<string, object>>("fb_profile", true, null) != null;
        TeacherId = json.Get<string>("tid", true, null);
        if (!string.IsNullOrEmpty(TeacherId))
        {
            var teacherProfile = json.Get<object>("teacher_profile", true, null);
            TeacherProfile = teacherProfile == null ? null : JsonConvert.DeserializeObject<TeacherProfile>(JsonConvert.SerializeObject(teacherProfile));
        }

        // Stays null when the list is absent; empty or non-text entries are dropped.
        var topics = json.Get<List<object>>("notification_topics", true, null);
        if (topics != null)
        {
            EnabledNotificationTopics = new HashSet<string>();
            foreach (var topic in topics)
            {
                var name = topic as string;
                if (!string.IsNullOrEmpty(name))
                {
                    EnabledNotificationTopics.Add(name);
                }
            }
        }

        LoadSubscription(json);

        var teacher = json.Get<Dictionary<string, object>>("claims_teacher", true, null);
        switch (teacher == null ? null : teacher.Get<string>("answer", true, null))
        {
            case "yes": IsTeacher = ClaimsTeacherResult.Yes; break;
            case "no": IsTeacher = ClaimsTeacherResult.No; break;
            case "ignored": IsTeacher = ClaimsTeacherResult.Ignored; break;
            default: IsTeacher = ClaimsTeacherResult.Ask; break;
        }

        CurrentSyllabusData = new DictionaryData(true);
        var syllabusData = json.Get<Dictionary<string, object>>("currentSyllabusData", true, null);
        if (syllabusData != null)
        {
            foreach (var pair in syllabusData)
            {
                CurrentSyllabusData[pair.Key] = pair.Value;
            }
        }

        Settings = new ProfileSettings();
        var settings = json.Get<Dictionary<string, object>>("settings", true, null);
        var reminder = settings == null ? null : settings.Get<Dictionary<string, object>>("daily_reminder", true, null);
        if (reminder != null)
        {
            Settings.dailyReminderEnabled = reminder.Get<bool>("enabled", true, false);
            var days = reminder.Get<List<object>>("days", true, null);
            if (days != null)
            {
                Settings.dailyReminderDays = days.ConvertAll(d => d.Get<int>(false, 0)).ToArray();
            }
        }

        var onboarding = json.Get<Dictionary<string, object>>("onboarding_completed", true, null);
        if (onboarding != null)
        {
            foreach (var pair in onboarding)
            {
                if (pair.Value.Get<bool>(true, false))
                {
                    onboardingCompleted.Add(InstrumentEx.Parse(pair.Key));
                }
            }
        }
    }

    public string Id { get; private set; }
    public string Group { get; private set; }
    public bool IsDummyUser { get; private set; }
    public bool IsAdmin { get; private set; }
    public Instrument LastUsedInstrument { get; private set; }
    public object DailyLessonStatus { get; private set; }
    public ClaimsTeacherResult IsTeacher { get; set; }
    public ProfileSettings Settings { get; private set; }

    /// <summary>The data of the syllabus being played (tasks, songs, levels), sent back on save.</summary>
    public DictionaryData CurrentSyllabusData { get; private set; }

    /// <summary>The syllabus data is read with the profile; a profile read without it gets an empty one here.</summary>
    public void RefreshSyllabusData()
    {
        if (CurrentSyllabusData == null)
            CurrentSyllabusData = new DictionaryData(true);
    }

    /// <summary>Set once an advertisement was shown to the player in this session.</summary>
    public bool AdWasShown { get; set; }

    /// <summary>Set once the syllabus progress is loaded, so that saving cannot overwrite it with an empty one.</summary>
    public bool ReadyForSaving { get; set; }

    public string Email { get; private set; }
    public string Username { get; private set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public bool IsNotPublic { get; private set; }
    public bool IsStudent { get; private set; }
    public bool HadFreeTrial { get; private set; }
    public string TeacherId { get; private set; }

    /// <summary>True when a Facebook profile is linked to the account (the answer has "fb_profile").</summary>
    public bool IsFacebookLinked()
    {
        return facebookLinked;
    }

    /// <summary>The teacher's details, read only for a profile with a teacher id.</summary>
    public TeacherProfile TeacherProfile { get; private set; }

    /// <summary>The notification topics the player wants; null when the server sent none.</summary>
    public HashSet<string> EnabledNotificationTopics { get; set; }

    /// <summary>The first name when there is one, else the username.</summary>
    public string DisplayName
    {
        get { return string.IsNullOrEmpty(FirstName) ? Username : FirstName; }
    }

    public void SetUsername(string username)
    {
        Username = username;
    }

    public void SetEmail(string email)
    {
        Email = email;
    }

    /// <summary>Sets the daily reminder's days (which turns it on) and saves them to the server.</summary>
    public void SetDailyReminderDays(int[] days)
    {
        Settings.dailyReminderDays = days;
        Settings.dailyReminderEnabled = true;
        SingletonBehaviour<ProfileManager>.Instance.SaveReminder();
    }

    /// <summary>A placeholder address given to accounts made without one: "NA_…" with no "@".</summary>
    public bool HasTemporaryEmail()
    {
        return Email != null && Email.StartsWith("NA_") && !Email.Contains("@");
    }

    /// <summary>Reads the subscription (Profile.Premium.cs).</summary>
    partial void LoadSubscription(Dictionary<string, object> json);

    public bool IsOnboardingCompleted(Instrument instrument)
    {
        return onboardingCompleted.Contains(instrument);
    }

    public void AddOnboarding(Instrument instrument)
    {
        onboardingCompleted.Add(instrument);
    }
}
