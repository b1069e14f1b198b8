using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The tutorial action steps (ActionStep/): steps built from their JSON settings and run as
// coroutines on the engine stand-in.
[Collection("Engine")]
public class ActionStepTests
{
    static Dictionary<string, object> Settings(params object[] pairs)
    {
        var d = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2) d[(string)pairs[i]] = pairs[i + 1];
        return d;
    }

    static void RunAll(IEnumerable<ActionStep.ActionStep> steps)
    {
        foreach (var step in steps)
        {
            IEnumerator run = step.Run(null);
            while (run.MoveNext()) EngineLoop.Step();
        }
    }

    // Job: a tutorial script moves and scales a scene object, hides one by its path under /Root,
    // removes another and adds a label with its text, in order.
    [Fact]
    public void ScriptedStepsMoveScaleHideAndRemoveObjects()
    {
        EngineLoop.Reset();
        var root = new GameObject("Root");
        var menu = new GameObject("Menu"); menu.transform.parent = root.transform;
        var button = new GameObject("Button"); button.transform.parent = menu.transform;
        var arrow = new GameObject("Arrow");
        var hint = new GameObject("Hint");

        RunAll(new ActionStep.ActionStep[]
        {
            new ActionStep.MoveGameObject(Settings("name", "Arrow", "x", 1.0, "y", "2", "z", 0)),
            new ActionStep.MoveGameObject(Settings("name", "Arrow", "x", 1.0, "y", 0, "z", 0)),
            new ActionStep.ScaleGameObject(Settings("name", "Arrow", "x", 0.5, "y", 0.5, "z", 0)),
            new ActionStep.EnableGameObject(Settings("name", "Menu/Button", "state", "false")),
            new ActionStep.DestroyAction(Settings("name", "Hint")),
            new ActionStep.AddComponentAction(Settings("object", "Arrow", "component", "UILabel")),
            new ActionStep.SetComponentProperty(Settings("object", "Arrow", "component", "UILabel", "param", "text", "value", "Tap here")),
        });
        EngineLoop.Step();

        Assert.Equal(new Vector3(2f, 2f, 0f), arrow.transform.localPosition);
        Assert.Equal(new Vector3(1.5f, 1.5f, 1f), arrow.transform.localScale);
        Assert.False(button.activeSelf);
        Assert.True(hint == null);
        Assert.Equal("Tap here", arrow.GetComponent<UILabel>().text);
    }

    // Rule: a step's "id" is optional, and a missing required setting fails when the step is built.
    [Fact]
    public void StepIdIsOptionalButRequiredSettingsAreNot()
    {
        Assert.Equal("intro", new ActionStep.VariableCondition(Settings("id", "intro")).Id);
        Assert.Null(new ActionStep.VariableCondition(Settings()).Id);
        Assert.ThrowsAny<System.Exception>(() => new ActionStep.DestroyAction(Settings("id", "x")));
    }

    // Rule: only UI widget components may be added or changed by a script.
    [Fact]
    public void OnlyUiComponentsMayBeChanged()
    {
        Assert.ThrowsAny<System.Exception>(() => new ActionStep.AddComponentAction(Settings("object", "A", "component", "Rigidbody")));
        Assert.ThrowsAny<System.Exception>(() => new ActionStep.SetComponentProperty(Settings("object", "A", "component", "Transform", "param", "x", "value", "1")));
    }
}
