using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

/// <summary>
/// Handles a horizontal sequence of GenericDigitalProgressBarSteps.
/// T is the exact class of the GenericDigitalProgressBarStep, for InstantiateUGUI() to use.
/// </summary>
public abstract class GenericDigitalProgressBar<T> : MonoBehaviour
    where T : GenericDigitalProgressBarStep
{
    /// <summary>
    /// The UI current step - zero based.
    /// If currentStep = 0 => none of the bars are active.
    /// If currentStep = stepCount => all the bars are active.
    /// </summary>
    public ReactiveProperty<int> CurrentStep { get; private set; }
    [SerializeField]
    private T stepProto;
    private List<T> stepList;
    private bool isInitialized;

    /// <summary>
    /// Creates multiple steps from the prototype.
    /// </summary>
    public void Initialize(int stepCount, int currentStep = 0)
    {
        // Initialize takes effect only once. Later calls are ignored, even with a different
        // stepCount.
        if (isInitialized)
        {
            return;
        }

        stepList = new List<T>();
        CurrentStep = new ReactiveProperty<int>(Mathf.Min(currentStep, stepCount));

        for (int i = 0; i < stepCount; i++)
        {
            stepList.Add(CreateStep());
        }

        // Hide the prototype because we've already copied it if needed.
        stepProto.gameObject.SetActive(false);

        // Display the current state.
        CurrentStep
            .Subscribe(csRaw =>
           {
               // Clamp to 0..stepCount so out-of-range values still display. For example, with 5
               // steps a value of 7 lights all five and -1 lights none.
               int clampedCs = Mathf.Max(Mathf.Min(csRaw, stepCount), 0);

               for (int i = 0; i < stepCount; i++)
               {
                   // The subscription fires at once with the current value while isInitialized is
                   // still false, so the starting state appears without fading. Later changes
                   // animate.
                   stepList[i].Toggle(i < clampedCs, isInitialized);
               }
           })
            .AddTo(this);

        // This must be set after Subscribe so that the first, immediate pass skips the animation.
        isInitialized = true;
    }

    /// <summary>
    /// Create a new UI step.
    /// </summary>
    private T CreateStep()
    {
        return ((RectTransform)stepProto.transform.parent).InstantiateUGUI<T>(stepProto, false);
    }
}
