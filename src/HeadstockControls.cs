using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The headstock at the tab editor's left edge: one label a string, showing the name of the open
/// string's note (first string on top). Labels without a string are hidden.
/// </summary>
public class HeadstockControls : MonoBehaviour
{
    [SerializeField]
    private List<Text> stringTuningTexts = new List<Text>();

    public void SetStringTuningTexts(List<string> stringNames)
    {
        for (int i = 0; i < stringTuningTexts.Count; i++)
        {
            var label = stringTuningTexts[i];
            if (label == null)
            {
                continue;
            }
            bool hasString = i < stringNames.Count;
            label.gameObject.SetActive(hasString);
            if (hasString)
            {
                label.text = stringNames[i];
            }
        }
    }
}
