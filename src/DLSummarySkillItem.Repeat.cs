/*
 * One skill line that sets its text and exposes the padding of the LayoutGroup it requires.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutGroup))]
public class DLSummarySkillItem : MonoBehaviour
{
    public Text ContentText;

    /// <summary>
    /// The getter returns the group's own RectOffset, so changing its top edits the group's padding
    /// in place.
    /// </summary>
    public RectOffset Padding
    {
        get { return GetComponent<LayoutGroup>().padding; }
        set { GetComponent<LayoutGroup>().padding = value; }
    }
    
    public void Initialize(string value)
    {
        ContentText.text = value;
    }
}
