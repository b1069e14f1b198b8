/*
 * Holds an inspector-set integer that TimeSignaturePopup reads through the read-only Value.
 */
using UnityEngine;

public class TimeSignatureButton : MonoBehaviour
{
    [SerializeField] private int buttonValue;
    public int Value
    {
        get
        {
            return buttonValue;
        }
    }
}
