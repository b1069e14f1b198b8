using System.Collections;
using System.Collections.Generic;
using MusicRepresentations;

/// <summary>
/// The signed-in player's profile as the server's /profile answer gives it (parsed by ProfileManager).
/// </summary>
public class Profile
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

    public Profile(Dictionary<string, object> json)
    {
        Id = json.Get<string>("_id");
        Group = json.Get<string>("group", true, null);
        IsDummyUser = json.Get<bool>("dummy", true, false);
        IsAdmin = json.Get<bool>("is_admin", true, false);
        LastUsedInstrument = InstrumentEx.Parse(json.Get<string>("last_used_instrument", true, null));
        DailyLessonStatus = json.Get<object>("daily_lesson_status", true, null);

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

    /// <summary>Set once the syllabus progress is loaded, so that saving cannot overwrite it with an empty one.</summary>
    public bool ReadyForSaving { get; set; }

    public bool IsOnboardingCompleted(Instrument instrument)
    {
        return onboardingCompleted.Contains(instrument);
    }

    public void AddOnboarding(Instrument instrument)
    {
        onboardingCompleted.Add(instrument);
    }
}
