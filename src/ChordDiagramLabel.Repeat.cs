/*
 * Exposes a serialized UI Text through LabelText and clears it in Awake when one is assigned.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class ChordDiagramLabel : MonoBehaviour
{
    [SerializeField]
    private Text labelComponent;

    private void Awake()
    {
        // When it is unassigned, Awake skips the clear, but LabelText still needs the Text set.
        if (labelComponent != null)
        {
            labelComponent.text = string.Empty;
        }
    }

    public string LabelText
    {
        get
        {
            return labelComponent.text;
        }
        set
        {
            labelComponent.text = value;
        }
    }
}
