using System.Collections.Generic;
using UniRx;
using Xunit;

// Playing along on the piano and singing, and the pages during a song, as a user reaches them: the game started as the
// Player starts it, the user's input through the Player's commands, the game's server stand-in in-process on a free
// port, and the MIDI device or the microphone playing the input made for the job's steps (Player/steps/).
[Collection("Engine")]
public class PlayModesJobTests : JobRun
{
    // Starts the game with the input made for the job, signs in a player onboarded on the instrument and starts the
    // instrument's seed song from the Songs tab ("Start here").
    void PlaySong(string instrument, string song, string wav = null, string midi = null)
    {
        Onboarded("lee", "secret12", instrument: instrument);
        Start(wav, midi);
        Texts(LogIn("lee", "secret12", 0));
        FramesUntil(() => MenuPage<MenuBar>.Visible.Value, 60);
        OpenSong(song);
        Texts("frames 10\npress SongOverview.OnPlayClicked");
    }

    static ScoreCalculator Score => ScoringHandler.Instance.ScoreCalculator;

    // Job: a pianist plays "C Major Chord" on a MIDI keyboard (piano-played.mid): the first chord with F4 for G4 is
    // wrong, the second right; the song's two chords are scored one by one, then the end screen.
    [Fact]
    public void APianistsMidiChordsAreScoredChordByChord()
    {
        PlaySong("piano", "C Major Chord", midi: "piano-played.mid");
        var chords = new List<bool>();
        LanleTor.Instance.GetExerciseSong().GetWelEvaluator().EventEvaluated.Subscribe(result => chords.Add(result.Success));
        FramesUntil(() => MenuPage<SongEndMenuPage>.Visible.Value, 40);

        Assert.Equal(new[] { false, true }, chords);
        Assert.Equal(2, Score.EventCount);
        Assert.Equal(1, Score.ChordsHit);
        Assert.True(Score.TotalScore > 0);
    }

    // Job: a singer sings "Sing A" (voice-played.wav): the first "la" on A3 is right, the second on C4 wrong; the end
    // screen comes with the score of the right note.
    [Fact]
    public void ASingersNotesAreScoredFromTheMicrophone()
    {
        PlaySong("voice", "Sing A", wav: "voice-played.wav");
        FramesUntil(() => MenuPage<SongEndMenuPage>.Visible.Value, 40);

        Assert.Equal(2, Score.EventCount);
        Assert.Equal(1, Score.NotesHit);
    }

    // Job: the song paused before its first chord; the mixer sets the piano's volume; practice mode at the slowest
    // tempo. The chords the keyboard plays during the pause are not played along: on again, both go by unplayed.
    [Fact]
    public void DuringAPauseTheMixerAndPracticeModeAnswerAndInputIsNotPlayedAlong()
    {
        PlaySong("piano", "C Major Chord", midi: "piano-played.mid");
        FramesUntil(() => MainGameplayController.Instance.IsPlaying(), 20);
        List<string> screens = Texts("press MainGameplayController.TogglePause\nframes 10\nscreen\npress PauseMenuPage.OnMixerButtonPressed\n" +
            "frames 20\nslide MixerMenuPage.VolumeSlider 0.5\nscreen\nkey Escape\nframes 60\npress PauseMenuPage.EnablePracticeMode\n" +
            "frames 20\nslide PracticeModeControlsUI.tempoSlider 0\npress PracticeModeControlsUI.OnTempoSliderValueChanged\nscreen");
        Assert.Equal(0, Score.EventCount);
        Texts("press MainGameplayController.TogglePause");
        FramesUntil(() => Score.EventCount == 2, 40);

        Assert.Contains("  PauseMenuPage\n    Items: active\n", screens[0]);
        Assert.Contains("    MixerButton: active\n", screens[0]);
        Assert.Contains("    MixerInstrumentLabel: text \"Piano volume\"\n    AdvancedOptionsPanel: active\n", screens[1]);
        Assert.Contains("    VolumeSlider: slider 0.5\n", screens[1]);
        Assert.Contains("    tempoValueLabel: label \"25%\"\n", screens[2]);
        Assert.Equal(0.25, LanleTor.Instance.GetExerciseAudioTrack().PlaybackSpeed, 2);
        Assert.Equal(0, Score.ChordsHit);
        // The app closed, every object torn down as the engine does: nothing throws.
        UnityEngine.EngineLoop.Reset();
        NoException();
    }

    // Rule: a singer's mixer has the vocal preset (the voice has no amp to take a gain): the voice effects' volume is
    // the gain times the volume, so either at zero mutes it.
    [Fact]
    public void TheSingersMixerSetsTheVoiceVolumeAsGainTimesVolume()
    {
        AudioEngine.EnsureInstance();
        AudioEffectsManager.InitVoiceEffects();
        var presets = new EffectPresetController(null, Instrument.Voice);
        presets.CurrentPreset.AdjustGain(0.5f);
        presets.CurrentPreset.AdjustVolume(0.4f);
        float atLow = AudioEffectsManager.Volume;
        presets.CurrentPreset.AdjustVolume(0.8f);
        float atHigh = AudioEffectsManager.Volume;
        presets.CurrentPreset.AdjustVolume(0f);
        float muted = AudioEffectsManager.Volume;
        AudioEffectsManager.Uninitialize();

        Assert.Equal(PresetEnum.FeedthroughReverb, presets.CurrentPresetEnum);
        Assert.True(atLow > 0);
        Assert.Equal(2 * atLow, atHigh, 4);
        Assert.Equal(0f, muted);
    }
}
