/*
 * Holds the player's onboarding answers and best skill-test scores, persisted as JSON under one
 * PlayerPrefs key. Load reads that JSON strictly and falls back to a fresh default state on any
 * error or null result, while Save writes it back. Test levels are looked up from SkillLevel and
 * the current instrument. RecordLeadScore and RecordRhythmScore merge the overlay's latest result
 * with the stored best.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

public class OnboardingState
{
    public enum TuningOption
    {
        Unknown,
        TuneNow,
        Tuned,
        NoInstrument
    }

    public enum NotationOption
    {
        Unknown,
        StandardNotation,
        PrivarenNotation,
        NoInstrument
    }

    /// <summary>
    /// Required.Always makes deserialization throw when the saved JSON lacks this member, so Load
    /// falls back to defaults.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public SkillLevel SkillLevel
    {
        get;
        set;
    }

    [JsonProperty(Required = Required.Always)]
    public bool OnboardingAdShown
    {
        get;
        set;
    }

    [JsonProperty(Required = Required.Always)]
    public TuningOption TuningState
    {
        get;
        set;
    }

    [JsonProperty(Required = Required.Always)]
    public NotationOption PianoNotation
    {
        get;
        set;
    }

    /// <summary>
    /// Although it has no JsonProperty attribute, Newtonsoft still serializes it because it is a
    /// public property.
    /// </summary>
    public bool SkillTestPlayed
    {
        get;
        set;
    }

    /// <summary>
    /// The attribute lets deserialization fill the private setter; the value stays null until a
    /// score is recorded.
    /// </summary>
    [JsonProperty]
    public EvaluationScore LeadScore
    {
        get;
        private set;
    }

    [JsonProperty]
    public EvaluationScore RhythmScore
    {
        get;
        private set;
    }

    public int AchievedLeadLevel
    {
        get
        {
            // A missing score counts as level 0.
            return (LeadScore != null) ? (int)LeadScore.Level : 0;
        }
    }

    public int AchievedRhythmLevel
    {
        get
        {
            return (RhythmScore != null) ? (int)RhythmScore.Level : 0;
        }
    }

    public int AchievedPrivarenLevel
    {
        get
        {
            // Integer division truncates, so lead 5 and rhythm 2 give 3.
            return (this.AchievedLeadLevel + this.AchievedRhythmLevel) / 2;
        }
    }

    public bool UserDidScoreLevel
    {
        get
        {
            bool flag = this.AchievedLeadLevel > 0;
            return flag || this.AchievedRhythmLevel > 0;
        }
    }

    public int? GetLeadTestLevel()
    {
        // Electric guitar maps Beginner to 2, Intermediate to 4 and Advanced to 6; any other skill
        // level gets null.
        if (ProfileManager.CurrentInstrument == DspUtilities.Instrument.ElectricGuitar)
        {
            switch (this.SkillLevel)
            {
                case SkillLevel.Beginner:
                    return new int?(2);
                case SkillLevel.Intermediate:
                    return new int?(4);
                case SkillLevel.Advanced:
                    return new int?(6);
                default:
                    return default(int?);
            }
        }
        // Keyboard maps to 2, 4 and 7. Other skill levels fall through to the null return, as do
        // all other instruments.
        if (ProfileManager.CurrentInstrument == DspUtilities.Instrument.Keyboard)
        {
            switch (this.SkillLevel)
            {
                case SkillLevel.Beginner:
                    return new int?(2);
                case SkillLevel.Intermediate:
                    return new int?(4);
                case SkillLevel.Advanced:
                    return new int?(7);
            }
        }
        return default(int?);
    }

    public int? GetRhythmTestLevel()
    {
        // Rhythm levels match the lead levels for electric guitar; for keyboard they are 3, 5 and
        // 7.
        if (ProfileManager.CurrentInstrument == DspUtilities.Instrument.ElectricGuitar)
        {
            switch (this.SkillLevel)
            {
                case SkillLevel.Beginner:
                    return new int?(2);
                case SkillLevel.Intermediate:
                    return new int?(4);
                case SkillLevel.Advanced:
                    return new int?(6);
                default:
                    return default(int?);
            }
        }
        if (ProfileManager.CurrentInstrument == DspUtilities.Instrument.Keyboard)
        {
            switch (this.SkillLevel)
            {
                case SkillLevel.Beginner:
                    return new int?(3);
                case SkillLevel.Intermediate:
                    return new int?(5);
                case SkillLevel.Advanced:
                    return new int?(7);
            }
        }
        return default(int?);
    }

    public bool HasNoInstrumentOrIsNewbie()
    {
        return this.TuningState == TuningOption.NoInstrument || this.PianoNotation == NotationOption.NoInstrument || this.SkillLevel == SkillLevel.Newbie;
    }

    public void RecordLeadScore()
    {
        LeadScore = BestScore(LeadScore);
    }

    public void RecordRhythmScore()
    {
        RhythmScore = BestScore(RhythmScore);
    }

    /// <summary>
    /// Unknown members in the saved JSON also throw, and Load catches that and returns defaults.
    /// </summary>
    private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
    {
        MissingMemberHandling = MissingMemberHandling.Error
    };

    const string PrefsKey = "OnboardingState";

    public static OnboardingState Load()
    {
        OnboardingState onboardingState;

        try
        {
            onboardingState = JsonConvert.DeserializeObject<OnboardingState>(PlayerPrefs.GetString(PrefsKey), SerializerSettings);
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to deserialize onboarding state: " + ex.Message);
            onboardingState = null;
        }

        return onboardingState ?? new OnboardingState();
    }

    public void Save()
    {
        // Serializes without SerializerSettings, which only affect reading; PlayerPrefs.Save then
        // writes the prefs to disk.
        PlayerPrefs.SetString(PrefsKey, JsonConvert.SerializeObject(this));
        PlayerPrefs.Save();
    }

    public static void Clear()
    {
        // Removes only the saved key, leaving any instance already in memory unchanged.
        PlayerPrefs.DeleteKey(PrefsKey);
    }

    /// <summary>
    /// Keeps the previous score only when its level is strictly higher. A previous 4 against a new
    /// 3 keeps 4, but a tie at 4 takes the new result.
    /// </summary>
    private static EvaluationScore BestScore(EvaluationScore previousScore)
    {
        EvaluationScore score = MenuPage<OnboardingScoreOverlay>.Instance.EvaluationCalculator.GetResult();
        bool flag = previousScore != null && previousScore.Level > score.Level;
        if (flag)
        {
            score = previousScore;
        }
        return score;
    }
}
