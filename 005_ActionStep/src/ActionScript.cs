using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A task's script as the server sends it: {"steps": [{"stepType": {settings}}, …]}. Each step becomes the
/// ActionStep class its type names, made with its settings; ScriptRunner runs them in order and jumps by
/// a step's "id". A step of a type this table does not know is logged and left out, so a step's position
/// can be lower than in the data.
/// </summary>
public class ActionScript
{
    /// <summary>
    /// The step types (the JSON keys of the script) and their classes; each has a public constructor taking
    /// the step's settings. Keys of the script format that no class here plays (stop, waitTime, highlight,
    /// unhighlight, openVideo, sendGameEvent, jumpOnClick, the mission_ and minigame_ steps) are not listed.
    /// </summary>
    static readonly Dictionary<string, Type> StepTypes = new Dictionary<string, Type>
    {
        { "goTo", typeof(ActionStep.GoToActionStep) },
        { "openMenu", typeof(ActionStep.OpenCloseMenuStep) },
        { "enableGameObject", typeof(ActionStep.SetActiveAction) },
        { "moveGameObject", typeof(ActionStep.MoveObjectAction) },
        { "scaleGameObject", typeof(ActionStep.ScaleObjectAction) },
        { "playSound", typeof(ActionStep.PlaySoundAction) },
        { "instantiate", typeof(ActionStep.InstantiateAction) },
        { "removeGameObject", typeof(ActionStep.RemoveAction) },
        { "setComponentProperty", typeof(ActionStep.SetComponentParameterAction) },
        { "addNewComponent", typeof(ActionStep.AddNewComponentAction) },
        { "jumpTo", typeof(ActionStep.JumpToAction) },
        { "goBackToPreviousJump", typeof(ActionStep.GoBackToPreviousJump) },
        { "playVoiceover", typeof(ActionStep.PlayVoiceoverAction) },
    };

    readonly List<ActionStep.ActionStep> steps = new List<ActionStep.ActionStep>();

    public ActionScript(Dictionary<string, object> data)
    {
        var stepList = ConversionHelper.Get<List<object>>(data, "steps", false, null);
        foreach (object item in stepList)
        {
            var step = ParseStep(ConversionHelper.Get<Dictionary<string, object>>(item, false, null));
            if (step != null)
            {
                steps.Add(step);
            }
        }
    }

    /// <summary>The first key of a step names its type; its value holds the settings.</summary>
    static ActionStep.ActionStep ParseStep(Dictionary<string, object> data)
    {
        foreach (KeyValuePair<string, object> entry in data)
        {
            Type stepType;
            if (!StepTypes.TryGetValue(entry.Key, out stepType))
            {
                Debug.LogError("The key '" + entry.Key + "' does not exist!");
                return null;
            }
            var settings = ConversionHelper.Get<Dictionary<string, object>>(entry.Value, false, null);
            return (ActionStep.ActionStep)Activator.CreateInstance(stepType, settings);
        }
        return null;
    }

    public List<ActionStep.ActionStep> GetSteps()
    {
        return steps;
    }

    /// <summary>The position of the step, or -1 when it is not in the script.</summary>
    public int IndexOfStep(ActionStep.ActionStep step)
    {
        return steps.IndexOf(step);
    }

    /// <summary>The position of the first step whose id is the name, or -1 when none has it.</summary>
    public int IndexOfAction(string actionName)
    {
        return steps.FindIndex(step => step.Id == actionName);
    }
}
