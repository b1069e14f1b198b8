/*
 * Builds a row of step objects cloned from a prototype and shows the first N of them, where N is
 * the reactive CurrentStep. Initialize makes count clones under the prototype's parent, hides the
 * prototype, then subscribes so every change of CurrentStep toggles each step.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;

/// <summary>
/// Generic implementation of digital progress bar.
/// </summary>
public class GenericDigitalProgressBar : GenericDigitalProgressBar<GenericDigitalProgressBarStep>
{
}

public abstract class GenericDigitalProgressBar<T> : MonoBehaviour where T : GenericDigitalProgressBarStep
{
    public ReactiveProperty<int> CurrentStep { get; private set; }

    [SerializeField]
    private T stepProto;
    List<T> stepList;
    bool isInitialized;

    public void Initialize(int count, int initialStep = 0)
    {
        int stepCount = count;

        // A second call returns here, so later count and initialStep values are ignored.
        if (isInitialized) {
            return;
        }

        stepList = new List<T>();

        CurrentStep = new ReactiveProperty<int>(Mathf.Min(initialStep, stepCount));

        for (int i = 0; i < stepCount; i++) {
            stepList.Add(CreateStep());
        }

        stepProto.gameObject.SetActive(false);

        // ReactiveProperty emits its current value on subscribe, so this first pass runs with
        // isInitialized false and toggles without animation; later changes animate.
        CurrentStep.Subscribe(step => {
            // Example: count 5, step 3 shows indexes 0 to 2 and hides 3 and 4; step -1 becomes 0
            // and hides all.
            step = Mathf.Max(Mathf.Min(step, stepCount), 0);

            for (int i = 0; i < stepCount; i++) {
                stepList[i].Toggle(i < step, isInitialized);
            }
        })
        .AddTo(this);

        isInitialized = true;
    }

    T CreateStep()
    {
        return stepProto.transform.parent.InstantiateAndPrepare(stepProto);
    }
}
