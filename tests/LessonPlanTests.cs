using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Lesson plans (daily lesson rows, the guided mission page): the stars a playlist row
// shows and the highlight of the task to play next.
[Collection("Engine")]
public class LessonPlanTests
{
    static Dictionary<string, object> Dict(params object[] pairs)
    {
        var d = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2) d[(string)pairs[i]] = pairs[i + 1];
        return d;
    }

    // Job: a playlist row shows one star count for each part of the song, 0 where none was earned.
    [Fact]
    public void RowStarsCoverEveryPartOfTheSong()
    {
        var songs = Dict("s1", Dict("0", Dict("stars", 2)));
        SongProgress.SetProfile(new Profile(Dict("_id", "u9", "currentSyllabusData", Dict("songs", songs))));

        Assert.Equal(new[] { 2, 0, 0 }, SongProgress.GetStars("s1", 3));
        Assert.Empty(SongProgress.GetStars("s1", 0));
    }

    // Job: the task to play next grows to the highlight size and swells back to it within 0.7 s;
    // size 1 brings it back to normal.
    [Fact]
    public void NextTaskHighlightEndsAtTheGivenSize()
    {
        EngineLoop.Reset();
        var task = new GameObject("task").transform;

        TweenUtility.MakeGoToNextAnimation(task, 1.4f);
        TweenUtility.ScaleOscillate(task, 1.4f);
        EngineLoop.Run(60);

        Assert.Equal(1.4f, task.localScale.x, 2);
        Assert.Equal(1.4f, task.localScale.y, 2);

        TweenUtility.MakeGoToNextAnimation(task, 1f);
        TweenUtility.ScaleOscillate(task, 1f);
        EngineLoop.Run(60);

        Assert.Equal(1f, task.localScale.x, 2);
        Assert.Equal(1f, task.localScale.y, 2);
        EngineLoop.Reset();
    }

    // Job: a tutorial on the guide overlay shows its popup in the asked look and, with
    // HighlightsClickable, lets clicks through to the highlighted control.
    [Fact]
    public void GuideOverlayTakesThePopupLookAndLetsHighlightsBeClicked()
    {
        EngineLoop.Reset();
        var content = new GameObject("guide").AddComponent<GuideStepsContent>();
        EngineLoop.FillPlaceholders(content);
        var centre = (RectTransform)typeof(GuideStepsContent)
            .GetField("centerBlocker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(content);
        var centreImage = centre.gameObject.AddComponent<UnityEngine.UI.Image>();
        var popup = (GuidePopup)typeof(GuideStepsContent)
            .GetField("guidePopup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(content);

        content.Show(new List<GuideStep>(), GuidePopup.GuidePopupType.LargeText, GuideStepsContent.BackgroundType.HighlightsClickable);

        Assert.Equal(GuidePopup.GuidePopupType.LargeText, popup.PopupType);
        Assert.False(centreImage.raycastTarget);
        EngineLoop.Reset();
    }
}
