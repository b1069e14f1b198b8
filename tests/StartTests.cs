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
    // opens the first screens: InitialMenuPage, then, with no signed-in user, AuthStartUpMenuPage.
    [Fact]
    public void StartOpensTheInitialPageThenTheSignInStartPage()
    {
        var log = new List<string>();
        Player.StartChain.SetApiAddress("http://127.0.0.1:8080");
        Player.StartChain chain = Player.StartChain.Start(log.Add);
        var opened = new List<string>();
        SingletonBehaviour<MenuManager>.Instance.MenuOpened += page => opened.Add(page.GetType().Name);
        EngineLoop.Run(10);

        Assert.Empty(chain.Missing.FindAll(name => name != "PrefabLinkInstaller"));
        Assert.Contains("ProjectContext: installing ProjectInstaller", log);
        Assert.Equal(new[] { "InitialMenuPage", "AuthStartUpMenuPage" }, opened.FindAll(name => name.EndsWith("MenuPage")));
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
