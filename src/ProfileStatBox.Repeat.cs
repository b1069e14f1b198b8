/*
 * Fills a stat box with a value and an upper-cased label; the integer overload turns the number
 * into text first.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileStatBox : MonoBehaviour
{
    public Text Value;
    public Text Label;
    public GameObject BorderLeft;

    public void Populate(int value, string label)
    {
        Populate(value.ToString(), label);
    }

    public void Populate(string value, string label)
    {
        Value.text = value;
        Label.text = label.ToUpper();
    }
}
