using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A slider with two handles that choose a range: the lower and the upper value. The level filters
/// use it for a range of song levels, the song timeline for the practice loop as fractions 0..1.
/// Setting a value tells MinValueChanged / MaxValueChanged (when it changed) and ValuesChanged.
/// </summary>
public class MinMaxSlider : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    [Serializable]
    public class ValueChangedEvent : UnityEvent<float> { }

    // A slider starts at the whole range of song levels, as the level filters are placed in the pages (no level
    // filtered); the song timeline sets its own 0..1 range.
    [SerializeField] private float lowerValue;
    [SerializeField] private float upperValue = LevelRange.MaxLevel;

    /// <summary>Told the new lower value when it changes.</summary>
    public ValueChangedEvent MinValueChanged = new ValueChangedEvent();
    /// <summary>Told the new upper value when it changes.</summary>
    public ValueChangedEvent MaxValueChanged = new ValueChangedEvent();
    /// <summary>Told after either value changed.</summary>
    public event EventHandler ValuesChanged;
    /// <summary>The player started dragging a handle.</summary>
    public event Action BegunDrag;
    /// <summary>The player let go of a handle.</summary>
    public event Action EndedDrag;

    /// <summary>The lower end of the chosen range.</summary>
    public float LowerValue
    {
        get { return lowerValue; }
        set { SetLower(value); NotifyValuesChanged(); }
    }

    /// <summary>The upper end of the chosen range.</summary>
    public float UpperValue
    {
        get { return upperValue; }
        set { SetUpper(value); NotifyValuesChanged(); }
    }

    /// <summary>The lower end of the chosen range (same as LowerValue).</summary>
    public float MinValue
    {
        get { return LowerValue; }
        set { LowerValue = value; }
    }

    /// <summary>The upper end of the chosen range (same as UpperValue).</summary>
    public float MaxValue
    {
        get { return UpperValue; }
        set { UpperValue = value; }
    }

    /// <summary>The lower end of the chosen range as a whole number (e.g. a level).</summary>
    public int Min
    {
        get { return Mathf.RoundToInt(LowerValue); }
    }

    /// <summary>The upper end of the chosen range as a whole number (e.g. a level).</summary>
    public int Max
    {
        get { return Mathf.RoundToInt(UpperValue); }
    }

    /// <summary>Sets both ends at once, telling the listeners once.</summary>
    public void UpdateValues(float min, float max)
    {
        SetLower(min);
        SetUpper(max);
        NotifyValuesChanged();
    }

    private void SetLower(float value)
    {
        if (lowerValue == value) { return; }
        lowerValue = value;
        MinValueChanged.Invoke(value);
    }

    private void SetUpper(float value)
    {
        if (upperValue == value) { return; }
        upperValue = value;
        MaxValueChanged.Invoke(value);
    }

    private void NotifyValuesChanged()
    {
        if (ValuesChanged != null) { ValuesChanged(this, EventArgs.Empty); }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (BegunDrag != null) { BegunDrag(); }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (EndedDrag != null) { EndedDrag(); }
    }
}
