/*
 * Builds an ordered list of action steps from a parsed data dictionary and lets callers find a
 * step's position. The constructor reads the "steps" list. ParseSteps turns each element into a
 * dictionary, and ParseStep picks the step class from StepTypes by key and constructs it through
 * reflection. Elements that give no step are dropped, so positions from IndexOfStep count only the
 * steps that were built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class ActionSequence {
    private System.Collections.Generic.List<ActionStep.ActionStep> steps;
    public ActionSequence(System.Collections.Generic.Dictionary<string, object> data) {
        steps = ParseSteps(ConversionHelper.Get<System.Collections.Generic.List<object>>(data, "steps", false, (System.Collections.Generic.List<object>)null));
    }
    /// <summary>
    /// Maps each key allowed in a step entry to the class built for it. Activator.CreateInstance
    /// passes one dictionary argument, so every listed type needs a public constructor that accepts
    /// a single dictionary. A key missing from this table is logged, and its entry is dropped.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, System.Type> StepTypes = new System.Collections.Generic.Dictionary<string, System.Type>(){{ "stop", typeof(ActionStep.StopActionStep) }, { "waitTime", typeof(ActionStep.WaitActionStep) }, { "highlight", typeof(ActionStep.HighlightActionStep) }, { "unhighlight", typeof(ActionStep.UnhighlightActionStep) }, { "openVideo", typeof(ActionStep.OpenVideoActionStep) }, { "goTo", typeof(ActionStep.GoToActionStep) }, { "openMenu", typeof(ActionStep.OpenCloseMenuStep) }, { "enableGameObject", typeof(ActionStep.SetActiveAction) }, { "moveGameObject", typeof(ActionStep.MoveObjectAction) }, { "scaleGameObject", typeof(ActionStep.ScaleObjectAction) }, { "playSound", typeof(ActionStep.PlaySoundAction) }, { "instantiate", typeof(ActionStep.InstantiateAction) }, { "removeGameObject", typeof(ActionStep.RemoveAction) }, { "setComponentProperty", typeof(ActionStep.SetComponentParameterAction) }, { "addNewComponent", typeof(ActionStep.AddNewComponentAction) }, { "jumpTo", typeof(ActionStep.JumpToAction) }, { "jumpOnClick", typeof(ActionStep.JumpOnClick) }, { "goBackToPreviousJump", typeof(ActionStep.GoBackToPreviousJump) }, { "sendGameEvent", typeof(ActionStep.SendGameEventAction) }, { "playVoiceover", typeof(ActionStep.PlayVoiceoverAction) }, { "mission_completeTask", typeof(ActionStep.Mission.CompleteTaskCommandHandler) }, { "mission_start", typeof(ActionStep.Mission.StartMissionCommandHandler) }, { "minigame_start", typeof(ActionStep.Mission.MinigameStartAction) }, { "minigame_complete", typeof(ActionStep.Mission.MinigameEndAction) }};
    private System.Collections.Generic.List<ActionStep.ActionStep> ParseSteps(System.Collections.Generic.List<object> data) {
        System.Collections.Generic.List<ActionStep.ActionStep> result = new System.Collections.Generic.List<ActionStep.ActionStep>();
        foreach (object item in data) {
            ActionStep.ActionStep step = ParseStep(ConversionHelper.Get<System.Collections.Generic.Dictionary<string, object>>(item, false, (System.Collections.Generic.Dictionary<string, object>)null));
            // A null step comes from an empty entry or an unknown key. Skipping it keeps nulls out
            // of the list, so the Id comparisons in IndexOfStep never meet a null element.
            if (step != null) {
                result.Add(step);
            }
        }
        return result;
    }
    private ActionStep.ActionStep ParseStep(System.Collections.Generic.Dictionary<string, object> data) {
        // Only the first enumerated pair is used, because both branches return inside the loop.
        // For an entry like {"goTo": {...}, "stop": {...}}, the later pairs are ignored. An empty
        // dictionary falls through and returns null.
        foreach (KeyValuePair<string, object> entry in data) {
            object[] args = new object[1] {
                ConversionHelper.Get<System.Collections.Generic.Dictionary<string, object>>(entry.Value, false, (System.Collections.Generic.Dictionary<string, object>)null)
            };
            if (!StepTypes.ContainsKey(entry.Key)) {
                Debug.LogError($"The key '{entry.Key}' does not exist!");
                return null;
            }
            ActionStep.ActionStep step = (ActionStep.ActionStep)Activator.CreateInstance(StepTypes[entry.Key], args);
            return step;
        }
        return null;
    }
    public System.Collections.Generic.List<ActionStep.ActionStep> GetSteps() {
        return steps;
    }
    /// <summary>
    /// Linear scan that returns the zero-based position of the first step whose Id equals stepId,
    /// or -1 if none does. When ids are duplicated, the earliest one wins.
    /// </summary>
    public int IndexOfStep(string stepId) {
        int result = 0;
        foreach (ActionStep.ActionStep item in steps) {
            if (item.Id == stepId) {
                return result;
            }
            result++;
        }
        return -1;
    }
    /// <summary>
    /// Same scan, but it matches the given step object with == and returns -1 if that step is not
    /// in this sequence.
    /// </summary>
    public int IndexOfStep(ActionStep.ActionStep step) {
        int result = 0;
        foreach (ActionStep.ActionStep item in steps) {
            if (item == step) {
                return result;
            }
            result++;
        }
        return -1;
    }
}
