/*
 * Builds an ordered list of action steps from parsed JSON and answers position queries over it.
 * The constructor reads the "steps" array. Each entry is a dictionary whose first key names a step
 * type in NameToType, and whose value is the parameter dictionary passed to that type's
 * constructor through reflection. Entries with unknown keys or no keys are dropped, so a step's
 * position in the list can differ from its position in the JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using PrivarenLib;

public class ActionSequence
{
    public ActionSequence(Dictionary<string, object> data)
    {
        _steps = GetList(MiniJSON.Get<List<object>>(data, "steps"));
    }

    /// <summary>
    /// Keeps the JSON order of the entries that produce a step; a null from CreateActionStep is
    /// skipped, so the list never holds nulls.
    /// </summary>
    private List<ActionStep.BaseActionStep> GetList(List<object> data)
    {
        List<ActionStep.BaseActionStep> actionList = new List<ActionStep.BaseActionStep>();

        foreach (object item in data)
        {
            ActionStep.BaseActionStep action = CreateActionStep(MiniJSON.Get<Dictionary<string, object>>(item));
            if (action != null)
            {
                actionList.Add(action);
            }
        }

        return actionList;
    }

    /// <summary>
    /// Only the first key is examined because the loop returns on its first pass, so further keys
    /// are ignored; an empty dictionary falls through to null.
    /// </summary>
    private ActionStep.BaseActionStep CreateActionStep(Dictionary<string, object> dict)
    {
        foreach (KeyValuePair<string, object> item in dict)
        {
            object[] parameters = new object[] { MiniJSON.Get<Dictionary<string, object>>(item.Value) };

            if (!NameToType.ContainsKey(item.Key))
            {
                Debug.LogError("The key '" + item.Key + "' does not exist!");
                return null;
            }

            // For example {"waitTime": {...}} creates a WaitTimeAction with the inner dictionary
            // as its single constructor argument; a mapped type lacking such a constructor makes
            // Activator throw.
            ActionStep.BaseActionStep result = ((ActionStep.BaseActionStep)Activator.CreateInstance(NameToType[item.Key], parameters));
            return result;
        }

        return null;
    }

    public List<ActionStep.BaseActionStep> getList()
    {
        return _steps;
    }

    /// <summary>
    /// Returns the position of the first step whose getType() equals the given string, or -1 when
    /// none matches.
    /// </summary>
    public int findFirstIndexOf(string type)
    {
        int i = 0;
        foreach (ActionStep.BaseActionStep step in _steps)
        {
            if (step.getType() == type)
            {
                return i;
            }
            i++;
        }

        return -1;
    }

    public int indexOf(ActionStep.BaseActionStep _step)
    {
        int i = 0;
        foreach (ActionStep.BaseActionStep step in _steps)
        {
            // Casting both sides to object forces a reference comparison, so only the very same
            // instance matches, even if a step type overloads ==.
            if ((object)step == (object)_step)
            {
                return i;
            }
            i++;
        }

        return -1;
    }

    private List<ActionStep.BaseActionStep> _steps;

    /// <summary>
    /// Maps each JSON step key, matched case-sensitively, to the class CreateActionStep
    /// instantiates.
    /// </summary>
    private static readonly Dictionary<string, Type> NameToType = new Dictionary<string, Type>()
    {
        { "stop",                   typeof(ActionStep.WaitForEverAction) },

        { "waitTime",               typeof(ActionStep.WaitTimeAction) },
        { "highlight",              typeof(ActionStep.HighlightAction) },
        { "unhighlight",            typeof(ActionStep.UnHighlightAction) },

        { "openVideo",              typeof(ActionStep.OpenVideoAction) },
        { "goTo",                   typeof(ActionStep.GoToAction) },
        { "openMenu",               typeof(ActionStep.OpenMenuAction) },

        { "enableGameObject",       typeof(ActionStep.EnableGameObject) },
        { "moveGameObject",         typeof(ActionStep.MoveGameObject) },
        { "scaleGameObject",        typeof(ActionStep.ScaleGameObject) },
        { "playSound",              typeof(ActionStep.PlaySoundAction) },
        { "instantiate",            typeof(ActionStep.InstantiateAction) },
        { "removeGameObject",       typeof(ActionStep.DestroyAction) },
        { "setComponentProperty",   typeof(ActionStep.SetComponentProperty) },
        { "addNewComponent",        typeof(ActionStep.AddComponentAction) },

        { "jumpTo",                 typeof(ActionStep.JumpToAction) },
        { "jumpOnClick",            typeof(ActionStep.JumpOnClickAction) },
        { "goBackToPreviousJump",   typeof(ActionStep.GoBackToPreviousJumpAction) },

        { "sendGameEvent",          typeof(ActionStep.SendGameEventAction) },

        { "playVoiceover",          typeof(ActionStep.PlayVoiceoverAction) },

        { "mission_completeTask",   typeof(ActionStep.Mission.MissionTaskCompleteAction) },
        { "mission_start",          typeof(ActionStep.Mission.MissionStartAction) },
        { "minigame_start",          typeof(ActionStep.Mission.MinigameStartAction) },
        { "minigame_complete",       typeof(ActionStep.Mission.MinigameEndAction) },

    };
}
