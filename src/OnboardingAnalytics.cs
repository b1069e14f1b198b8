/*
 * Static helpers that turn onboarding milestones into analytics events, each building a string
 * property map for AnalyticsUtil. Event names and property keys are fixed literals, so any query
 * on them depends on exact spelling and casing. Most calls pass true, true as the two trailing
 * flags; TrackInstrumentSet is the exception.
 */
using System.Collections.Generic;

public static class OnboardingAnalytics
{
	public static void TrackInstrumentSet(Instrument instrument)
	{
		// Both keys get the same ApiString value: one instrument yields instrument and syllabus
		// set to the identical string.
		Dictionary<string, string> props = new Dictionary<string, string>();
		props.Add("instrument", instrument.ApiString());
		props.Add("syllabus", instrument.ApiString());
		// The event is sent twice under the same name. The first send has instrument and syllabus
		// keys and flags false, true. The profile property is set next. The second send has a
		// Starting Instrument key and flags true, false.
		AnalyticsUtil.TrackEvent("Starting Instrument Selected", "Registration", string.Empty, props, false, true);
		AnalyticsUtil.SetPeopleProperties(SingletonBehaviour<ProfileManager>.Instance.Current, new Dictionary<string, string> { { "Starting Instrument", instrument.ApiString() } });
		AnalyticsUtil.TrackEvent("Starting Instrument Selected", "Registration", string.Empty, new Dictionary<string, string> { { "Starting Instrument", instrument.ApiString() } }, true, false);
	}

	public static void TrackSkillSelected(SkillLevel skillLevel)
	{
		// skillLevel is sent as the enum member name produced by ToString.
		AnalyticsUtil.TrackEvent("Skill Level Selected", "Onboarding", string.Empty, new Dictionary<string, string> { { "skillLevel", skillLevel.ToString() } }, true, true);
	}

	public static void TrackTuningScreen(bool skipped, bool noInstrumentSelected)
	{
		// The two values are formatted differently: tuningSkipped yields lowercase true or false,
		// while bool.ToString yields True or False for No Instrument Selected.
		AnalyticsUtil.TrackEvent("Tuning Completed", "Onboarding", string.Empty, new Dictionary<string, string>
		{
			{
				"tuningSkipped",
				skipped ? "true" : "false"
			},
			{
				"No Instrument Selected",
				noInstrumentSelected.ToString()
			}
		}, true, true);
	}

	public static void TrackOnWelcomeFreeSongsCompleted(int leadLevel, int rhythmLevel, int privarenLevel)
	{
		AnalyticsUtil.TrackEvent("Onboarding Songs Completed", "Onboarding", string.Empty, new Dictionary<string, string>
		{
			{
				"leadLevel",
				leadLevel.ToString()
			},
			{
				"rhythmLevel",
				rhythmLevel.ToString()
			},
			{
				"privarenLevel",
				privarenLevel.ToString()
			}
		}, true, true);
	}

	public static void TrackOnboardingCompleted(SkillLevel skillLevel)
	{
		AnalyticsUtil.TrackEvent("Onboarding Completed", "Onboarding", string.Empty, new Dictionary<string, string> { { "skillLevel", skillLevel.ToString() } }, true, true);
	}

	public static void TrackWelcomeFreeSongsSkipped()
	{
		// Called without a property map, unlike the events above.
		AnalyticsUtil.TrackEvent("Onboarding Songs Skipped", "Onboarding");
	}

	public static void TrackOnNoInstrumentSelected(string source)
	{
		AnalyticsUtil.TrackEvent("No Instrument Selected", "Onboarding", string.Empty, new Dictionary<string, string> { { "No Instrument Selected Source", source } }, true, true);
	}

	public static void TrackPianoNotationSelector(bool isUsingStandardNotation)
	{
		// true maps to Standard and false to Enhanced.
		AnalyticsUtil.TrackEvent("Onboarding Piano Notation Selected", "Onboarding", string.Empty, new Dictionary<string, string> { { "Piano Notation", (!isUsingStandardNotation) ? "Enhanced" : "Standard" } }, true, true);
	}

	public static void TrackIntroVideoStarted()
	{
		AnalyticsUtil.TrackEvent("Intro video started", "Onboarding");
	}

	public static void TrackIntroVideoEnded()
	{
		AnalyticsUtil.TrackEvent("Intro video ended", "Onboarding");
	}

	public static void TrackCalibrationStarted()
	{
		AnalyticsUtil.TrackEvent("Calibration started", "Onboarding");
	}

	public static void TrackCalibrationEnded()
	{
		AnalyticsUtil.TrackEvent("Calibration ended", "Onboarding");
	}

	public static void TrackTuningVideoStarted()
	{
		AnalyticsUtil.TrackEvent("Tuning video started", "Onboarding");
	}

	public static void TrackTuningVideoEnded()
	{
		AnalyticsUtil.TrackEvent("Tuning video ended", "Onboarding");
	}

	public static void TrackAdShown()
	{
		AnalyticsUtil.TrackEvent("Ad shown", "Onboarding");
	}

	public static void TrackSkillTestPlayed()
	{
		AnalyticsUtil.TrackEvent("Skill test played", "Onboarding");
	}
}
