/*
 * Exposes a read-only integer set in the inspector for a button.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeSignatureButton : MonoBehaviour
{
    [SerializeField]
    private int buttonValue;

    public int Value
    {
        get { return this.buttonValue; }
    }
}
