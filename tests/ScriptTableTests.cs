using System.Collections.Generic;
using UnityEngine;
using Xunit;

// A tutorial script as the game reads it (ActionSequence's step table) and runs it
// (ScriptRunner): each step's name makes its step, and the steps run one after another.
[Collection("Engine")]
public class ScriptTableTests
{
    static Dictionary<string, object> Step(string name, params object[] pairs)
    {
        var settings = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2) settings[(string)pairs[i]] = pairs[i + 1];
        return new Dictionary<string, object> { { name, settings } };
    }

    // Job: a script waits, moves an object and stops; what follows "stop" does not run.
    [Fact]
    public void ScriptWaitsMovesAndStopsBeforeTheLaterSteps()
    {
        EngineLoop.Reset();
        var arrow = new GameObject("Arrow");
        var runner = new GameObject("Runner").AddComponent<ScriptRunner>();
        var script = new ActionSequence(new Dictionary<string, object>
        {
            { "steps", new List<object>
                {
                    Step("waitTime", "seconds", 0.5),
                    Step("moveGameObject", "name", "Arrow", "x", 1, "y", 0, "z", 0),
                    Step("stop"),
                    Step("moveGameObject", "name", "Arrow", "x", 5, "y", 0, "z", 0),
                }
            }
        });

        runner.Init(script);
        runner.Run();
        EngineLoop.Step();
        Assert.Equal(0f, arrow.transform.localPosition.x);

        EngineLoop.Run(60);
        Assert.Equal(1f, arrow.transform.localPosition.x);
        Assert.False(runner.Running);
    }
}
