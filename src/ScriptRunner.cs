/*
 * Runs an ActionSequence as a coroutine, handing one shared context object to each step. Init must
 * come before Run, because it resets the jump state and preloads the voiceovers the script plays.
 * JumpToAction and GoBackToPreviousJump only set a pending index, which the loop applies after the
 * current step ends, and Stop likewise takes effect only after that step.
 */
using UniRx;
using System.Collections;
using System.Collections.Generic;
using BestHTTP.Logger;
using UnityEngine;


public class ScriptRunner : SingletonBehaviour<ScriptRunner>
{
    /// <summary>
    /// Maps a target action name to the index of the step that was running when the jump to it was
    /// made, so GoBackToPreviousJump can return there.
    /// </summary>
    private Dictionary<string, int> _jumps = new Dictionary<string, int>();
    private ActionStep.ActionStep _currentStep;

    private object _context;

    private ActionSequence _script;
    private bool _stopped;
    private List<string> voiceovers = new List<string>();
    /// <summary>
    /// -1 means no jump is pending.
    /// </summary>
    private int _nextStepJumpTo;

    public ScriptRunner()
    {
    }

    public bool Running
    {
        get;
        private set;
    }

    public bool Paused
    {
        get;
        set;
    }

    private void Awake()
    {
        RegisterSingleton();
    }

    private void OnDestroy()
    {
        UnregisterSingleton();
    }

    public void Init(ActionSequence script, object context = null)
    {
        _jumps.Clear();
        _script = script;
        _stopped = false;
        _currentStep = null;
        _nextStepJumpTo = -1;
        _context = context;
        voiceovers.Clear();
        foreach (var actionStep in script.GetSteps())
        {
            switch (actionStep)
            {
                case ActionStep.PlayVoiceoverAction voiceOver:
                    voiceovers.Add(voiceOver.Name);
                    break;
            }
        }

        // Subscribe with no handlers starts the load and ignores its result.
        VoiceOverPlayer.LoadKeys(voiceovers).Subscribe();
    }

    public void Run()
    {
        Running = true;
        StartCoroutine(RunActionSteps());
    }

    public void Stop()
    {
        _stopped = true;
        VoiceOverPlayer.UnloadKeys(voiceovers);
    }

    public void JumpToAction(string actionName)
    {
        Debug.Log("Jumping to " + actionName);
        if (_currentStep != null)
        {
            _currentStep.Interrupt();
        }

        _jumps[actionName] = _script.IndexOfStep(_currentStep);
        _nextStepJumpTo = _script.IndexOfStep(actionName);
        Debug.Log("next step id: " + _nextStepJumpTo);
    }

    public void JumpToActionObject(ScriptableObject obj)
    {
        JumpToAction(obj.name);
    }

    private IEnumerator RunActionSteps()
    {
        Debug.Log("Running script!");
        var actions = _script.GetSteps();
        for (var i = 0; i < actions.Count; i++)
        {
            Debug.Log("Running step: " + actions[i].GetType().ToString());
            _currentStep = actions[i];
            yield return StartCoroutine(
                actions[i].Run(_context)
            );
            // Pausing only holds between steps, so a step that is already running is not paused
            // here.
            while (Paused)
            {
                yield return null;
            }

            Debug.Log("step done.");
            if (_stopped)
            {
                Debug.Log("Script stopped.");
                break;
            }

            // if we want to jump to another id
            if (_nextStepJumpTo > -1)
            {
                // The loop's i++ then lands on the target: a target of 4 sets i to 3, and the next
                // pass runs step 4.
                i = _nextStepJumpTo - 1; // -1 to make it inclusive
                _nextStepJumpTo = -1;
            }
        }

        Running = false;
    }

    public void GoBackToPreviousJump(string JumpKeyName)
    {
        if (_jumps.ContainsKey(JumpKeyName))
        {
            // Returning to the stored index runs again the step that made the jump, since the loop
            // resumes at that index inclusively.
            _nextStepJumpTo = _jumps[JumpKeyName];
        }
        else
        {
            Debug.LogWarning("Key " + JumpKeyName + " doesn't exist!");
        }
    }
}
