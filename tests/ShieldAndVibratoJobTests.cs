using System.Globalization;
using Drasaren.WelEvaluator;
using Xunit;

// The shield trainer and the vibrato visualizer as a user reaches them: the Player's start chain and input, the game's
// server stand-in in-process with its seed (the voice syllabus's "Shield and vibrato" mission, opened by its link), a
// new singer signed up through the pages, an A3 sung with a vibrato of 5.5 Hz and ±50 cents as the microphone's input.
[Collection("Engine")]
public class ShieldAndVibratoJobTests : JobRun
{
    // Job: the shield trainer calibrates its loudest level while the input sings (silence never ends that step), runs
    // its waves and ends; its task done, the vibrato visualizer opens and reads the sung vibrato's depth and rate.
    [Fact]
    public void TheShieldCalibratesFromTheVoiceAndTheVisualizerReadsItsVibrato()
    {
        Start("vibrato-sung.wav");
        SignUpToCourseMap("sv", "Voice");
        Texts("link privaren://mission/5eed0000000000000000051d");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 30);
        Texts("press GuidedMissionTaskView[Vibrato].OnClicked\nframes 30");
        Assert.True(MenuPage<GuidedMissionMenuPage>.IsTopmost());
        Texts("press GuidedMissionTaskView[Shield].OnClicked");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 30);
        Texts("press TaskUI.OnPlayClicked");
        FramesUntil(() => MenuPage<ShieldVoiceTrainerMenuPage>.Instance != null && MenuPage<ShieldVoiceTrainerMenuPage>.Instance.GameplayUI.activeSelf, 150);
        FramesUntil(() => MenuPage<MinigameEndMenuPage>.IsTopmost(), 80);
        Assert.Contains("shows: \"Your Nexus survived\"", Texts("screen")[0]);

        Texts("key Escape\nframes 30");
        // (the app's rating question comes when the process played enough before)
        if (MenuPage<RateGateMenu>.IsTopmost()) Texts("key Escape\nframes 30");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 30);
        Texts("key Escape");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 30);
        Texts("press GuidedMissionTaskView[Vibrato].OnClicked");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 30);
        Texts("press TaskUI.OnPlayClicked");
        FramesUntil(() => MenuPage<VibratoVisualizer>.IsTopmost(), 30);
        Texts("frames 180");
        VibratoVisualizer page = MenuPage<VibratoVisualizer>.Instance;
        Assert.InRange(float.Parse(page.VibratoFrequency.Label.text.Replace("Hz", ""), CultureInfo.InvariantCulture), 5f, 6.5f);
        Assert.InRange(float.Parse(page.VibratoDepth.Label.text.Replace("Hz", ""), CultureInfo.InvariantCulture), 5f, 9f);
        NoException();
    }

    // The vibrato visualizer opened as its task opens it, on a fresh launch's evaluator before any frame was heard:
    // its analyzer reads the voice evaluator's frame hop at once (0 on a fresh launch until the evaluator is made).
    [Fact]
    public void TheVibratoVisualizerOpensBeforeAnyFrameIsHeard()
    {
        typeof(VoiceEvaluator).GetProperty("FrameHopSeconds").SetValue(null, 0f);
        Start("vibrato-sung.wav");
        FramesUntil(() => LanleTor.Instance.Initialized);
        VibratoVisualizer.Show(LanleTor.Instance.GetExerciseSong().GetWelEvaluator());
        Texts("frames 10");
        Assert.True(MenuPage<VibratoVisualizer>.IsTopmost());
        NoException();
    }
}
