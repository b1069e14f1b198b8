using System.Linq;
using UnityEngine;
using Xunit;

// Learning: what the daily goal popup reports when it shows and hides,
// and how the task launcher waits for the voice engine before it opens a voice game.
[Collection("Engine")]
public class DailyLessonTests
{
    // Job: the daily goal popup's content going on and off screen is reported with its variant.
    [Fact]
    public void DailyGoalContentShownAndHiddenIsReported()
    {
        ContentTracking.OnContentShown(ContentId.DailyGoalReached, 3, null);
        ContentTracking.OnContentHidden(ContentId.DailyGoalReached, 3);

        var events = AnalyticsService.LoggedEvents.ToList();
        var shown = events.Last(e => e.Name == "Content Shown");
        var hidden = events.Last(e => e.Name == "Content Hidden");
        Assert.Equal("DailyGoalReached", shown.Attributes["Content"]);
        Assert.Equal(3, shown.Attributes["Variant"]);
        Assert.Equal(3, hidden.Attributes["Variant"]);
        Assert.True(events.IndexOf(shown) < events.IndexOf(hidden));
    }

    // Rule: a voice game asked for before the DSP side is up opens once, on the frame it is up.
    [Fact]
    public void VoiceGameWaitsForTheVoiceEngine()
    {
        EngineLoop.Reset();
        LanleTor.Instance.Shutdown();
        new GameObject("runner").AddComponent<CoroutineRunner>();
        int opened = 0;

        DrasarenAssetLoader.Instance.AddLoadingCompleteListener(() => opened++);
        EngineLoop.Run(3);
        Assert.Equal(0, opened);

        LanleTor.Instance.Initialize(new Zenject.DiContainer());
        EngineLoop.Run(3);
        Assert.Equal(1, opened);

        // Once it is up, a later request opens at once.
        DrasarenAssetLoader.Instance.AddLoadingCompleteListener(() => opened++);
        Assert.Equal(2, opened);

        LanleTor.Instance.Shutdown();
        EngineLoop.Reset();
    }

    // Rule: a completed lesson set once more (the profile loaded again) still comes back at the
    // next midnight.
    [Fact]
    public void CompletedLessonSetAgainIsAvailableAgainTheNextDay()
    {
        EngineLoop.Reset();
        var completed = new { status_code = DailyLessonStatusCode.Completed };
        DailyLesson.SetState(completed);
        DailyLesson.SetState(completed);
        Assert.Equal(DailyLessonStatusCode.Completed, DailyLesson.StatusCode.Value);

        var frameTime = EngineLoop.FrameTime;
        EngineLoop.FrameTime = 86400f; // a frame is a day of game time: the next midnight comes at once
        try { EngineLoop.Run(3); }
        finally { EngineLoop.FrameTime = frameTime; }

        Assert.Equal(DailyLessonStatusCode.Available, DailyLesson.StatusCode.Value);
        EngineLoop.Reset();
    }
}
