using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Xunit;
using Zenject;

// The start: the MainMenu scene's chain as the Player runs it (Player/StartChain.cs).
[Collection("Engine")]
public class StartTests : IDisposable
{
    public StartTests() { EngineLoop.Reset(); }

    // The start makes the app's MIDI input feeder and audio engine, which live as long as the process; each test
    // ends them.
    public void Dispose()
    {
        EngineLoop.Reset();
        if (MidiInputFeeder.Instance != null) MidiInputFeeder.Instance.Dispose();
        if (AudioEngine.Instance != null) AudioEngine.Instance.Dispose();
    }

    // Job: the start installs the ProjectContext and the MainMenu scene context, and PrivarenInitializer's Start
    // opens the first screens (InitialMenuPage, then, with no signed-in user, AuthStartUpMenuPage, which shows the
    // loading page again while it looks for a stored sign-in and, with none, closes it) and runs to its last step:
    // the app is marked initialized and the LyricsLoader made.
    [Fact]
    public void StartOpensTheInitialPageThenTheSignInStartPageAndRunsToItsEnd()
    {
        var log = new List<string>();
        Player.StartChain.SetApiAddress("http://127.0.0.1:8080");
        Player.StartChain chain = Player.StartChain.Start(log.Add);
        var opened = new List<string>();
        SingletonBehaviour<MenuManager>.Instance.MenuOpened += page => opened.Add(page.GetType().Name);
        EngineLoop.Run(30);

        Assert.Empty(chain.Missing);
        Assert.Contains("ProjectContext: installing ProjectInstaller", log);
        Assert.Equal(new[] { "InitialMenuPage", "AuthStartUpMenuPage", "InitialMenuPage" }, opened.FindAll(name => name.EndsWith("MenuPage")));
        Assert.True(MenuPage<AuthStartUpMenuPage>.IsTopmost());
        Assert.True(SingletonBehaviour<PrivarenInitializer>.Instance.Initialized);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LyricsLoader>());
    }

    // Job: a scene the game loads additively is set going from the Player's scene table as it loads: its root
    // behaviours are made and injected from its context, whose installers ran into a child of the MainMenu's
    // container; its objects go when it is unloaded.
    [Fact]
    public void ALoadedSceneIsSetGoingAndGoesWhenUnloaded()
    {
        var log = new List<string>();
        Player.StartChain.Start(log.Add);
        EngineLoop.Run(30);
        var tab = new AsyncScene("Gameplay3DElements", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        tab.Show().Subscribe();
        EngineLoop.Run(3);

        Assert.Contains("SceneContext Gameplay3DElements: installing TabSceneInstaller", log);
        var blocks = UnityEngine.Object.FindObjectOfType<TabBlocks>();
        Assert.NotNull(blocks);
        Assert.Same(LanleTor.Instance.GetExerciseSong().GetWelEvaluator(), blocks.Wel);
        Assert.NotNull(blocks.Args);

        tab.Hide().Subscribe();
        EngineLoop.Run(3);
        Assert.Null(UnityEngine.Object.FindObjectOfType<TabBlocks>());
        Assert.NotNull(SingletonBehaviour<MenuManager>.Instance);
    }

    // Rule: each context has its own player synth, the one that code outside injection reaches: the app's
    // (ProjectContext) through AppSettings, the MainMenu scene's through SharedSoundResourcesProvider.
    [Fact]
    public void EachContextSharesItsPlayerSynthWithStaticCallers()
    {
        Player.StartChain chain = Player.StartChain.Start(_ => { });

        var projectSynth = chain.ProjectContext.Container.Resolve<PlayerSynthProxy>();
        var sceneSynth = chain.SceneContext.Container.Resolve<PlayerSynthProxy>();
        Assert.Same(projectSynth, AppSettings.PlayerSynth);
        Assert.Same(sceneSynth, SharedSoundResourcesProvider.PlayerSynth);
        Assert.NotSame(projectSynth, sceneSynth);
    }
}
