// Stand-in for NGUI's UISlider: holds a value 0..1; a change runs onChange, a finished drag calls onDragFinished.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public delegate void OnDragFinished();

    public Transform thumb;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public OnDragFinished onDragFinished;

    [SerializeField] private float mValue = 1f;
    public int numberOfSteps;

    public float value
    {
        get
        {
            float v = mValue;
            if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            return v;
        }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            EventDelegate.Execute(onChange);
        }
    }
}
