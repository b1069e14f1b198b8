using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Timed ad lesson: the scheduler steps through AdSets in order, and once past the end the lesson
/// is over and AdSetAfterLessonIsOver is used.
/// </summary>
public class AdLesson
{
    public AdLesson(List<string> adSets, AdsScheduler scheduler, float secondsForFirstAd, string adSetAfterLessonIsOver)
    {
        AdSets = adSets;
        Scheduler = scheduler;
        TimeUntilNextLesson = TimeSpan.FromSeconds(secondsForFirstAd);
        AdSetAfterLessonIsOver = adSetAfterLessonIsOver;
    }

    private AdLesson() { }

    /// <summary>List of ad sets the lesson follows</summary>
    public List<string> AdSets { get; private set; }

    /// <summary>Scheduler to figure out which ad should be played at any given time</summary>
    public AdsScheduler Scheduler { get; private set; }

    /// <summary>Amount of time left until the lesson should be displayed again</summary>
    public TimeSpan TimeUntilNextLesson { get; private set; }

    /// <summary>Name of the adSet to display and rotate after the lesson has finished</summary>
    public string AdSetAfterLessonIsOver { get; private set; }

    /// <summary>Debug string</summary>
    public override string ToString()
    {
        return "AdLesson: sets " + string.Join(",", AdSets.ToArray()) + ", scheduler " + Scheduler + ", current ad set: " + GetCurrentAdSet();
    }

    /// <summary>Return the ad set that is currently showing. This is either one of the AdSets or the AdSetAfterLessonIsOver</summary>
    public string GetCurrentAdSet()
    {
        var index = Scheduler.CurrentAdIndex;
        // An index past the last listed set means the lesson has finished. Every later call
        // returns the after-lesson set.
        if (index < AdSets.Count)
        {
            return AdSets[index];
        }
        return AdSetAfterLessonIsOver;
    }

    /// <summary>
    /// Output order matches input order, so a lesson's list position is its lesson index.
    /// </summary>
    public static List<AdLesson> ParseLessons(List<object> lessonsSpec)
    {
        var lessons = new List<AdLesson>();

        for (var i = 0; i < lessonsSpec.Count; i++)
        {
            var lessonSpec = lessonsSpec[i].Get(fallbackValue: default(Dictionary<string, object>));
            var lesson = new AdLesson();

            var adSetForLesson = lessonSpec.Get("sets", fallbackValue: default(List<object>));
            lesson.AdSets = adSetForLesson.ConvertListItemTypesTo<string>();
            lessons.Add(lesson);

            // Spec uses minutes, but we use seconds. Convert everything to seconds
            var minutesBetweenAds = lessonSpec.Get("minutesBetweenAds", fallbackValue: default(List<object>));
            var secondsBetweenAds = new float[minutesBetweenAds.Count];
            const float secondsPerMinute = 60;
            for (var k=0; k < minutesBetweenAds.Count; k++)
            {
                // Example: 2.5 minutes becomes 150 seconds. In development mode every gap is
                // forced to 20 seconds whatever the spec says.
                secondsBetweenAds[k] = Convert.ToSingle(minutesBetweenAds[k]) * secondsPerMinute;
                if (PrivarenSettings.DevelopmentMode)
                {
                    secondsBetweenAds[k] = 20;
                }
            }

            // The indexer, not Get, is used here, so a missing "minutesBetweenAdsAfterLesson" key
            // throws KeyNotFoundException and aborts the whole parse.
            var secondsBetweenAdsForLastLesson = Convert.ToSingle(lessonSpec["minutesBetweenAdsAfterLesson"], CultureInfo.InvariantCulture) * secondsPerMinute;
            lesson.Scheduler = new AdsScheduler(secondsBetweenAds, secondsBetweenAdsForLastLesson);

            // Fractional hours are allowed. Example: 0.5 gives a 30-minute wait.
            lesson.TimeUntilNextLesson = TimeSpan.FromHours(Convert.ToSingle(lessonSpec["hoursUntilNextLesson"], CultureInfo.InvariantCulture));
            if (PrivarenSettings.DevelopmentMode)
            {
                // Development mode replaces the spec value entirely.
                lesson.TimeUntilNextLesson = AdLessonController.TimeUntilNextLessonDevMode;
            }
            lesson.AdSetAfterLessonIsOver = lessonSpec.Get<string>("adSetAfterLesson");
        }
        return lessons;
    }
}
