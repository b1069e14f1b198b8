using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A drop-down of strings (the dev menu's instrument and syllabus version choosers): the items it
/// offers and the one chosen. Choosing an item it does not offer adds it.
/// </summary>
public class ComboBox : MonoBehaviour
{
    private List<string> items = new List<string>();

    /// <summary>The choices. Given new ones, the chosen item stays if it is among them, else the first is chosen.</summary>
    public List<string> Items
    {
        get { return items; }
        set
        {
            items = value ?? new List<string>();
            if (!items.Contains(SelectedItem))
            {
                SelectedItem = items.Count > 0 ? items[0] : null;
            }
        }
    }

    public string SelectedItem { get; private set; }

    public void SetItemAsSelected(string item)
    {
        if (item != null && !items.Contains(item))
        {
            items.Add(item);
        }
        SelectedItem = item;
    }
}
