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

    public void Dispose() { EngineLoop.Reset(); }

    // Job: the start installs the ProjectContext and the MainMenu scene context and runs frames; with no MIDI
    // device and no microphone running, the user's input type the app sees is NONE.
    [Fact]
    public void StartRunsTheMainMenuContextsAndTheInputTypeIsNone()
    {
        var log = new List<string>();
        Player.StartChain.SetApiAddress("http://127.0.0.1:8080");
        Player.StartChain chain = Player.StartChain.Start(log.Add);
        EngineLoop.Run(10);

        DiContainer scene = chain.SceneContext.Container;
        var seen = new List<UserInputType>();
        scene.Resolve<UniRx.IObservable<UserInputType>>().Subscribe(seen.Add);
        Assert.Equal(new[] { UserInputType.None }, seen);
        Assert.Contains("ProjectContext: installing ProjectInstaller", log);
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
