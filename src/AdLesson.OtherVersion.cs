/*
 * A lesson is an ordered list of ad set names plus an AdScheduler. GetCurrentAdSet indexes the
 * list with the scheduler's CurrentAdIndex and falls back to AdSetAfterLessonIsOver once the index
 * runs past the end. CreateLessonsFromYaml builds lessons from parsed YAML, converting minutes and
 * hours to seconds and applying shorter fixed values in development mode.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class AdLesson
{
	// ------------------------------------------------------------------------
	// PUBLIC PROPERTIES
	// ------------------------------------------------------------------------
	public List<string> AdSets { get; private set; }

	public AdScheduler Scheduler { get; private set; }

	public float WaitSecondsUntilNextLesson { get; private set; }

	public string AdSetAfterLessonIsOver { get; private set; }

	// ------------------------------------------------------------------------
	// PUBLIC METHODS
	// ------------------------------------------------------------------------
	public AdLesson(List<string> adSets,
		AdScheduler scheduler, float waitSecondsUntilNextLesson,
		string adSetAfterLesson)
	{
		AdSets = adSets;
		Scheduler = scheduler;
		WaitSecondsUntilNextLesson = waitSecondsUntilNextLesson;
		AdSetAfterLessonIsOver = adSetAfterLesson;
	}

	private AdLesson()
	{
	}

	public override string ToString ()
	{
		return "AdLesson: sets " + string.Join(",", AdSets.ToArray()) +
			", scheduler " + Scheduler.ToString() +
			", current ad set: " + GetCurrentAdSet();
	}

	/// <summary>
	/// Example: with sets [a, b], CurrentAdIndex 1 gives b, and an index of 2 or more gives
	/// AdSetAfterLessonIsOver.
	/// </summary>
	public string GetCurrentAdSet()
	{
		int currentAd = Scheduler.CurrentAdIndex;
		if (currentAd < AdSets.Count)
		{
			return AdSets [currentAd];
		}
		else
		{
			return AdSetAfterLessonIsOver;
		}
	}

	public static List<AdLesson> CreateLessonsFromYaml(
		List<object> yaml)
	{
		List<AdLesson> lessons = new List<AdLesson>();

		// For each lesson
		for(int i = 0; i < yaml.Count; ++i)
		{
			Dictionary<string, object> lessonDict = YamlUtils.Get< Dictionary< string, object > >(yaml[i]);

			// Create this lesson
			AdLesson thisLesson = new AdLesson();

			// Sets
			List<object> adSets = YamlUtils.Get<List<object>>(lessonDict, "sets");
			thisLesson.AdSets = YamlUtils.ConvertListItemTypesTo<string> (adSets);
			// The lesson is added before its other properties are set; the list holds the same
			// object, so the later assignments still show up in the result.
			lessons.Add(thisLesson);

			// Frequency
			List< object > adFreqObjects =
				YamlUtils.Get< List< object > >(lessonDict, "minutesBetweenAds");
			float[] adFreqFloats = new float[adFreqObjects.Count];
			float nSecsInOneMin = 60;
			for(int k = 0; k < adFreqObjects.Count; ++k)
			{
				// Minutes become seconds, so 1.5 becomes 90. In development mode every interval is
				// replaced by 20 seconds.
				adFreqFloats[k] =
					System.Convert.ToSingle(adFreqObjects[k]) * nSecsInOneMin;
				if(DevelopmentSettings.DevelopmentMode)
				{
					adFreqFloats[k] = 20.0f;
				}
			}

			float adFreqAfter = System.Convert.ToSingle(
				lessonDict["minutesBetweenAdsAfterLesson"],
				System.Globalization.CultureInfo.InvariantCulture) * nSecsInOneMin;

			thisLesson.Scheduler =
				new AdScheduler(adFreqFloats, adFreqAfter);

			// Hours until next lesson
			thisLesson.WaitSecondsUntilNextLesson = System.Convert.ToSingle(
				lessonDict["hoursUntilNextLesson"],
				System.Globalization.CultureInfo.InvariantCulture) * nSecsInOneMin *
				nSecsInOneMin;
			// Hours are multiplied by 60 twice, so 2 hours gives 7200 seconds; development mode
			// replaces this with 60 seconds.
			if(DevelopmentSettings.DevelopmentMode)
			{
				thisLesson.WaitSecondsUntilNextLesson = 60.0f;
			}

			// Ad set after lesson
			thisLesson.AdSetAfterLessonIsOver =
				YamlUtils.Get<string>(lessonDict, "adSetAfterLesson");
		}

		return lessons;
	}
}
