/*
 * Shows a toggleable instrument choice with an icon and name. Each click flips Selected, which
 * tints the icon.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StudentInviteFormInstrument : MonoBehaviour
{
    public Image Icon;
    public Text Name;

    public Color SelectedColor;

    public
    Instrument Instrument
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Initializes this instance with data from the given object definition.
    /// </summary>
    public
    void 
    Initialize(Instrument instrument)
    {
        this.Instrument = instrument;

        Icon.sprite = SingletonBehaviour<InstrumentIconMap>.Instance
            .GetIcon(instrument);

        this.Name.text = instrument.ToString();
    }


    bool selected;
    public bool Selected
    {
        get
        {
            return this.selected;
        }
        private set
        {
            // The icon is only recolored when the value changes: SelectedColor when selected,
            // white otherwise.
            if (value != this.selected)
            {
                this.selected = value;
                this.Icon.color = this.selected ? SelectedColor : Color.white;
            }
        }
    }


    public
    void 
    OnClick()
    {
        this.Selected = ! this.Selected;
    }
}
