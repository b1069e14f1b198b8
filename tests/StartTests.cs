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

    // The start makes the app's MIDI input feeder, which lives as long as the process; each test ends it.
    public void Dispose()
    {
        EngineLoop.Reset();
        if (MidiInputFeeder.Instance != null) MidiInputFeeder.Instance.Dispose();
    }

    // Job: the start installs the ProjectContext and the MainMenu scene context, and PrivarenInitializer's Start
    // opens the first screens (InitialMenuPage, then, with no signed-in user, AuthStartUpMenuPage) and runs to its
    // last step: the app is marked initialized and the LyricsLoader made.
    [Fact]
    public void StartOpensTheInitialPageThenTheSignInStartPageAndRunsToItsEnd()
    {
        var log = new List<string>();
        Player.StartChain.SetApiAddress("http://127.0.0.1:8080");
        Player.StartChain chain = Player.StartChain.Start(log.Add);
        var opened = new List<string>();
        SingletonBehaviour<MenuManager>.Instance.MenuOpened += page => opened.Add(page.GetType().Name);
        EngineLoop.Run(30);

        Assert.Empty(chain.Missing.FindAll(name => name != "PrefabLinkInstaller"));
        Assert.Contains("ProjectContext: installing ProjectInstaller", log);
        Assert.Equal(new[] { "InitialMenuPage", "AuthStartUpMenuPage" }, opened.FindAll(name => name.EndsWith("MenuPage")));
        Assert.True(SingletonBehaviour<PrivarenInitializer>.Instance.Initialized);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LyricsLoader>());
    }

    // Job: a scene the game loads additively is set going from the Player's scene table as it loads (its root
    // behaviours made and switched on under its own context), and its objects go when it is unloaded.
    [Fact]
    public void ALoadedSceneIsSetGoingAndGoesWhenUnloaded()
    {
        Player.StartChain.Start(_ => { });
        var background = new AsyncScene("BackgroundScene", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        background.Show().Subscribe();
        EngineLoop.Run(3);

        var camera = UnityEngine.Object.FindObjectOfType<BackgroundSceneCameraController>();
        Assert.NotNull(camera);
        Assert.True(camera.isActiveAndEnabled);

        background.Hide().Subscribe();
        EngineLoop.Run(3);
        Assert.Null(UnityEngine.Object.FindObjectOfType<BackgroundSceneCameraController>());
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
