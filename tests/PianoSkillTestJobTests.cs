using System.Collections.Generic;
using Xunit;

// The piano's skill test as a new pianist takes it: the Player's start chain and input, the game's server stand-in
// in-process with its seeded piano songs (the lead songs at the skill test's levels, the rhythm song "C Major Chord"),
// and a MIDI keyboard playing Player/steps/piano-skill-test.mid (the songs' two chords, in time).
[Collection("Engine")]
public class PianoSkillTestJobTests : JobRun
{
    public PianoSkillTestJobTests()
    {
        ForgetOnboarding();
    }

    // Job: a beginner on the piano with a MIDI keyboard: the skill test's lead song (the server's at the beginner's
    // level) and rhythm song load and play, each chord played right, and the evaluation page counts them all.
    [Fact]
    public void ABeginnerPianistPlaysTheSkillTestsSongsToItsEvaluation()
    {
        Start(midi: "piano-skill-test.mid");
        SignUpOnPages("pip", "secret", "Piano");
        List<string> screens = Texts("press OnboardingSkillsMenuPage.SetSkillLevel Beginner\nframes 20\npress PianoNotationMenuPage.OnStandardNotationSelected");
        FramesUntil(() => MenuPage<GetReadyMenuPage>.IsTopmost());
        screens.AddRange(Texts("screen"));
        FramesUntil(() => MenuPage<OnboardingEvaluationMenuPage>.IsTopmost(), 120);
        screens.AddRange(Texts("frames 10\nscreen"));

        Assert.Contains("    SkillText: text \"LEAD SKILLS\"\n", screens[0]);
        Assert.Contains("    AccuracyText: text \"100\"\n", screens[1]);
        NoException();
    }
}
