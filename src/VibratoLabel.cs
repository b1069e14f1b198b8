/*
 * Shows a rate with one decimal followed by "Hz"; 0 or anything above 40 shows just "Hz". For
 * example, 5.26 gives "5.3Hz".
 */
using UnityEngine;

public class VibratoLabel : MonoBehaviour
{
    public UnityEngine.UI.Text Label;

    public float Value { set
        {
            string valueString;
            if (value == 0 || value > 40)
            {
                valueString = string.Empty;
            }
            else
            {
                valueString = string.Format("{0:0.0}", value);
            }
            Label.text = valueString + "Hz";
        }
    }
}
