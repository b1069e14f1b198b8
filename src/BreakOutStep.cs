/*
 * One row in the break-out step list: it shows a step value and, when its remove button is
 * pressed, hands itself to the callback given at Initialize so the owner can find and delete it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BreakOutStep : MonoBehaviour
{
    #region DrasarenSerialized

    [SerializeField] Text stepValueText;

    #endregion

    int stepIndex;
    int stepValue;
    Action<BreakOutStep> callback;

    public int Step { get { return stepValue; } }

    public void Initialize(int step, Action<BreakOutStep> onRemovedStep)
    {
        callback = onRemovedStep;
        stepValue = step;
        stepValueText.text = stepValue.ToString();
    }

    public void OnRemovePressed()
    {
        if (callback != null)
        {
            callback(this);
        }
    }
}
