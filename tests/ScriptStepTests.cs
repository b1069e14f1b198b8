using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The script's "sendGameEvent" step (ActionStep/SendGameEventAction) and the depth line the webcam
// viewer is moved along (FretboardDepthline).
[Collection("Engine")]
public class ScriptStepTests
{
    static void Run(ActionStep.ActionStep step)
    {
        IEnumerator run = step.Run(null);
        while (run.MoveNext()) EngineLoop.Step();
    }

    // Job: a tutorial script sends a game event; the listeners of that event hear it with the message.
    [Fact]
    public void SendGameEventStepReachesTheEventsListeners()
    {
        EngineLoop.Reset();
        var heard = new List<string>();
        GlobalEventSystem.Listener listener = (sender, message) => heard.Add(message);
        GlobalEventSystem.RegisterListener(GlobalEventSystem.GlobalEvent.ExercisePartChanged, listener);
        try
        {
            Run(new ActionStep.SendGameEventAction(new Dictionary<string, object> { { "name", "ExercisePartChanged" }, { "message", "part 2" } }));
            // An event name the game does not have is only warned about; nobody hears anything.
            Run(new ActionStep.SendGameEventAction(new Dictionary<string, object> { { "name", "NoSuchEvent" } }));
        }
        finally
        {
            GlobalEventSystem.UnregisterListener(GlobalEventSystem.GlobalEvent.ExercisePartChanged, listener);
        }
        Assert.Equal(new[] { "part 2" }, heard);
    }

    // The webcam viewer changes only its depth in front of the camera, not its place on screen.
    [Fact]
    public void DepthLineMovesOnlyTheLocalDepth()
    {
        EngineLoop.Reset();
        var viewer = new GameObject("Viewer").transform;
        viewer.localPosition = new Vector3(1f, 3f, 0f);
        FretboardDepthline.SetNewPosition(viewer, 34.7f);
        Assert.Equal(new Vector3(1f, 3f, 34.7f), viewer.localPosition);
    }
}
