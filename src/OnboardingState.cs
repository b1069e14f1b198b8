/*
 * Holds the player's onboarding answers and skill-test results and stores them as JSON under one
 * PlayerPrefs key. Suggested test levels come from SkillLevel and the current instrument. Achieved
 * levels come from the best lead and rhythm scores, which LevelTestRunner updates through
 * FinishLeadExercise and FinishRhythmExercise.
 */
using BestHTTP;
using Newtonsoft.Json;
using System;
using UnityEngine;

public class OnboardingState
{
	public enum TuningStates {
		Unknown = 0,
		Tuned,
		Skipped,
		TuneNow,
		NoInstrument,
	}

	public enum PianoNotations {
		Unknown = 0,
		StandardNotation,
		PrivarenNotation
	}

	private const string PlayerPrefsKey = "OnboardingState";

	/// <summary>
	/// With Error, an unknown property in the stored JSON makes deserialization throw, and
	/// LoadState then returns a fresh state; the same happens when a Required.Always property is
	/// absent.
	/// </summary>
	private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings {
		MissingMemberHandling = MissingMemberHandling.Error
	};

	[JsonProperty(Required = Required.Always)]
	public SkillLevel SkillLevel { get; set; }
	[JsonProperty(Required = Required.Always)]
	public bool OnboardingAdShown { get; set; }
	[JsonProperty(Required = Required.Always)]
	public TunerSettingsHandler.TunerSettingsPref TuningState { get; set; }
	[JsonProperty(Required = Required.Always)]
	public PianoType UserPianoType { get; set; }

	[JsonProperty(Required = Required.Always)]
	public PianoNotations PianoNotation { get; set; }

	[JsonProperty(Required = Required.Always)]
	public Genre Genre { get; set; }

	public bool SkillTestPlayed { get; set; }

	/// <summary>
	/// The setters are private, so [JsonProperty] is what lets Json.NET restore these scores on
	/// load.
	/// </summary>
	[JsonProperty]
	public EvaluationScore LeadScore { get; private set; }
	[JsonProperty]
	public EvaluationScore RhythmScore { get; private set; }
	/// <summary>
	/// Each achieved level is 0 when no score has been recorded.
	/// </summary>
	public int AchievedLeadLevel { get { return(LeadScore != null ? (int)LeadScore.Level : 0); } }

	public int AchievedRhythmLevel { get { return (RhythmScore != null ? (int)RhythmScore.Level : 0); } }

	public int AchievedPrivarenLevel {
		get {
			// Integer division truncates: lead 5 and rhythm 2 give 3.
			return (AchievedLeadLevel + AchievedRhythmLevel) / 2;
		}
	}

	public bool UserDidScoreLevel {
		get {
			return AchievedLeadLevel > 0 || AchievedRhythmLevel > 0;
		}
	}

	/// <summary>
	/// Returns null for instruments other than guitar and piano, or for any SkillLevel outside the
	/// three listed.
	/// </summary>
	public int? GetSuggestedLeadSkillLevel()
	{
		if (ProfileManager.CurrentInstrument == Instrument.Guitar)
		{
			switch (SkillLevel)
			{
				case SkillLevel.Beginner: return 2;
				case SkillLevel.Intermediate: return 4;
				case SkillLevel.Advanced: return 6;
			}
		}
		else if (ProfileManager.CurrentInstrument == Instrument.Piano)
		{
			switch (SkillLevel)
			{
				case SkillLevel.Beginner: return 2;
				case SkillLevel.Intermediate: return 4;
				case SkillLevel.Advanced: return 7;
			}
		}
		return null;
	}

	/// <summary>
	/// For piano, the beginner and intermediate rhythm levels are one step higher than the lead
	/// levels: 3 and 5.
	/// </summary>
	public int? GetSuggestedRhythmSkillLevel()
	{
		if (ProfileManager.CurrentInstrument == Instrument.Guitar)
		{
			switch (SkillLevel)
			{
				case SkillLevel.Beginner: return 2;
				case SkillLevel.Intermediate: return 4;
				case SkillLevel.Advanced: return 6;
			}
		}
		else if (ProfileManager.CurrentInstrument == Instrument.Piano)
		{
			switch (SkillLevel)
			{
				case SkillLevel.Beginner: return 3;
				case SkillLevel.Intermediate: return 5;
				case SkillLevel.Advanced: return 7;
			}
		}
		return null;
	}

	/// <summary>
	/// Any one of the three conditions is enough.
	/// </summary>
	public bool IsNoInstrumentUser()
	{
		if (TuningState == TunerSettingsHandler.TunerSettingsPref.NoInstrument) {
			return true;
		}

		if (UserPianoType == PianoType.NoInstrument) {
			return true;
		}

		return SkillLevel == SkillLevel.Newbie;
	}

	public void FinishLeadExercise()
	{
		LeadScore = GetHighScoreEvaluation(LeadScore);
	}

	public void FinishRhythmExercise()
	{
		RhythmScore = GetHighScoreEvaluation(RhythmScore);
	}

	public static OnboardingState LoadState() {
		OnboardingState state;
		try {
			state = JsonConvert.DeserializeObject<OnboardingState>(PlayerPrefs.GetString(PlayerPrefsKey), jsonSettings);
		} catch(Exception e) {
			Debug.LogError("Failed to deserialize onboarding state: " + e.Message);
			state = null;
		}

		// Failures are logged, and a null or failed result is replaced by a new instance, so
		// callers never get null.
		return state ?? new OnboardingState();
	}

	public void SaveState() {
		PlayerPrefs.SetString(PlayerPrefsKey, JsonConvert.SerializeObject(this));
		// Save writes the change to disk.
		PlayerPrefs.Save();
	}

	public static void ClearState() {
		PlayerPrefs.DeleteKey(PlayerPrefsKey);
	}

	/// <summary>
	/// The earlier score is kept only if its level is strictly higher; on a tie, for example 4 and
	/// 4, the new result wins.
	/// </summary>
	private static EvaluationScore GetHighScoreEvaluation(EvaluationScore lastScore) {
		EvaluationScore score = MenuPage<OnboardingScoreOverlay>.Instance.EvaluationCalculator.GetResult();

		return lastScore != null && lastScore.Level > score.Level ?
			lastScore : score;
	}
}
