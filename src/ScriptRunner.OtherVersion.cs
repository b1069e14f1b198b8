/*
 * Singleton behaviour that runs an ActionScript's steps one after another in a coroutine. Init
 * must come before Run: it resets the jump state and starts preloading the script's voiceovers,
 * which Stop releases. A step can redirect the flow through JumpToAction, which records where the
 * jump came from so GoBackToPreviousJump can return there. Jumps, pauses and stops take effect
 * only when the current step's coroutine ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class ScriptRunner : SingletonBehaviour<ScriptRunner>
{
    private Dictionary<string, int> jumps = new Dictionary<string, int>();

    private ActionScript chosenScript;
    private bool isStopped;

    private ActionStep.StepBase currentStep;

    private int nextStepJumpTo;
    private object contextObject;
    private IDisposable preloadingSubscription;
    private List<string> voiceovers = new List<string>();

    public ScriptTask CurrentTask { get; private set; }

    public bool Running { get; private set; }

    public bool Paused { get; set; }

    private void Awake()
    {
        base.RegisterSingleton();
    }

    private void OnDestroy()
    {
        Disposable.SafeDispose(ref preloadingSubscription);
        base.UnregisterSingleton();
    }

    public void Init(ScriptTask task)
    {
        CurrentTask = task;
        jumps.Clear();
        chosenScript = task.Script;
        isStopped = false;
        currentStep = null;
        nextStepJumpTo = -1;
        voiceovers.Clear();

        foreach (var step in chosenScript.GetSteps())
        {
            if (step is ActionStep.PlayVoiceover playVoiceoverStep)
            {
                voiceovers.Add(playVoiceoverStep.Name);
            }
        }

        // The empty handler is there only to start the preload. The subscription is kept so
        // OnDestroy can dispose it.
        preloadingSubscription = VoiceoverPreloader.Preload(voiceovers).Subscribe(delegate { });
    }

    public void Run(ScriptRunMode mode = ScriptRunMode.Normal)
    {
        // Only MainGameplay mode suppresses the mini-game end screen; any other mode clears the
        // flag.
        MiniGameMain.NeverShowEndScreen = mode == ScriptRunMode.MainGameplay;
        Running = true;
        StartCoroutine(RunActionSteps());
    }

    public void Stop()
    {
        isStopped = true;
        VoiceoverPreloader.Release(voiceovers);
    }

    public void JumpToAction(string actionName)
    {
        Debug.Log("Jumping to " + actionName);

        if (currentStep != null)
        {
            currentStep.Interrupt();
        }

        // Stores the index of the step that issued the jump, keyed by the target name. A later
        // jump to the same name overwrites it.
        jumps[actionName] = chosenScript.IndexOf(currentStep);

        nextStepJumpTo = chosenScript.FindStepIndex(actionName);
        Debug.Log("next step id: " + nextStepJumpTo);
    }

    public void JumpToActionObject(ScriptableObject actionObject)
    {
        JumpToAction(actionObject.name);
    }

    private IEnumerator RunActionSteps()
    {
        Debug.Log("Running script!");
        var steps = chosenScript.GetSteps();
        for (var i = 0; i < steps.Count; ++i)
        {
            Debug.Log("Running step: " + steps[i].GetType());
            currentStep = steps[i];

            yield return StartCoroutine(steps[i].Run(CurrentTask));

            // Pausing holds the runner only between steps; a running step is not paused by this.
            while (Paused)
            {
                yield return null;
            }

            Debug.Log("step done.");

            // Stop does not cut a step short; it is checked once the step has finished.
            if (isStopped)
            {
                Debug.Log("Script stopped.");
                Running = false;
                yield break;
            }

            if (nextStepJumpTo > -1)
            {
                // Subtracts one because the loop's ++i follows. For example, a target of 5 sets i
                // to 4, and step 5 runs next.
                i = nextStepJumpTo - 1;
                nextStepJumpTo = -1;
            }
        }

        Running = false;
    }

    public void GoBackToPreviousJump(string actionName)
    {
        if (jumps.ContainsKey(actionName))
        {
            // Reuses the jump target mechanism. The stored index belongs to the step that jumped,
            // so that step runs again after the current one ends.
            nextStepJumpTo = jumps[actionName];
        }
        else
        {
            Debug.LogWarning("Key " + actionName + " doesn't exist!");
        }
    }
}
