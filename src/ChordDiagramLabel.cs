/*
 * Shows a chord name in a UI Text: Awake clears it if one is assigned, and LabelText reads and
 * writes that same Text directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChordDiagramLabel : MonoBehaviour
{
    [SerializeField]
    private Text labelComponent;

    void Awake()
    {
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
