/*
 * An icon button for one instrument that tints itself when selected and passes its instrument to
 * Callback when clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StudentInstrumentButton : MonoBehaviour
{
    public Image Icon;
    public Color SelectedColor;

    Instrument instrument;
    public Instrument Instrument
    {
        get { return instrument; }
        set
        {
            // The icon is looked up only when the instrument actually changes.
            if (value != instrument)
            {
                instrument = value;
                Icon.sprite = SingletonBehaviour<InstrumentIconMap>.Instance.GetIcon(value);
            }
        }
    }

    bool selected;
    public bool Selected
    {
        get { return selected; }
        set
        {
            if (value != selected)
            {
                selected = value;
                // Unselected buttons go back to untinted white.
                Icon.color = selected ? SelectedColor : Color.white;
            }
        }
    }

    public System.Action<Instrument> Callback;

    public void OnClick()
    {
        // Callback must be assigned before any click; StudentInstrumentSelector.Init sets it.
        Callback(Instrument);
    }
}
