// Stand-in for NGUI's UIInput: holds an edited text; a change runs onChange. No keyboard is read.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public UILabel label;
    public int characterLimit;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    [SerializeField] private string mValue = string.Empty;
    private bool mSelected;

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? string.Empty;
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (mValue == v) return;
            mValue = v;
            if (label != null) label.text = v;
            EventDelegate.Execute(onChange);
        }
    }

    /// <summary>
    /// Setting isSelected only stores the flag. NGUI's UIInput also makes the object the UICamera
    /// selection, which starts editing.
    /// </summary>
    public bool isSelected
    {
        get { return mSelected; }
        set { mSelected = value; }
    }
}
