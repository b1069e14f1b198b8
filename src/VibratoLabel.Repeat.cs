/*
 * Shows a frequency with one decimal and an Hz suffix. Zero, or any value above 40, shows only the
 * suffix.
 */
using UnityEngine;
using UnityEngine.UI;

public class VibratoLabel: MonoBehaviour
{
    public Text Label;

    public float Value
    {
        set
        {
            string freqStr;

            if (value == 0f || value > 40f)
            {
                freqStr = string.Empty;
            }
            else
            {
                freqStr = string.Format("{0:0.0}", value);
            }

            Label.text = freqStr + "Hz";
        }
    }
}
