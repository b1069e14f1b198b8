using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Xunit;

// The game's reactive helpers on the engine stand-in's frame loop.
[Collection("Engine")]
public class ReactiveTests : IDisposable
{
    public ReactiveTests() { EngineLoop.Reset(); }

    public void Dispose() { EngineLoop.Reset(); }

    public class Panel : MonoBehaviour { }

    // Job: a value that comes while a behaviour's object is inactive is held back and given when it is active again.
    [Fact]
    public void ValuesWaitWhileTheBehaviourIsDisabled()
    {
        var panel = new GameObject("panel").AddComponent<Panel>();
        var source = new Subject<int>();
        var seen = new List<int>();
        using (source.DeferWhileDisabled(panel).Subscribe(seen.Add))
        {
            source.OnNext(1);
            panel.gameObject.SetActive(false);
            source.OnNext(2);
            EngineLoop.Step();
            Assert.Equal(new[] { 1 }, seen);

            panel.gameObject.SetActive(true);
            Assert.Equal(new[] { 1, 2 }, seen);
        }
    }

    // Job: a callback-style coroutine becomes an observable that gives its result on a later frame.
    [Fact]
    public void CoroutineResultsArriveAfterTheFramesTheyWait()
    {
        string result = null;
        bool completed = false;
        RxCoroutine.Create<string>((done, fail) => WaitFrames(2, () => done("ready")))
            .Subscribe(x => result = x, () => completed = true);

        EngineLoop.Step();
        Assert.Null(result);
        EngineLoop.Step();
        EngineLoop.Step();
        Assert.Equal("ready", result);
        Assert.True(completed);
    }

    // A coroutine that ends without reporting completes the observable with no value; a reported error fails it.
    [Fact]
    public void CoroutinesEndingSilentlyCompleteAndReportedErrorsFail()
    {
        int values = 0;
        bool completed = false;
        Exception error = null;
        RxCoroutine.Create<int>(done => WaitFrames(1, () => { })).Subscribe(_ => values++, () => completed = true);
        RxCoroutine.Create<int>((done, fail) => WaitFrames(1, () => fail(new TimeoutException())))
            .Subscribe(_ => values++, e => error = e);

        EngineLoop.Run(3);
        Assert.Equal(0, values);
        Assert.True(completed);
        Assert.IsType<TimeoutException>(error);
    }

    static IEnumerator WaitFrames(int frames, Action then)
    {
        for (int i = 0; i < frames; i++) yield return null;
        then();
    }
}
