/*
 * Exposes an image's fill amount as a property that sets the meter level.
 */
using UnityEngine;
using UnityEngine.UI;

public class VoiceActivityMeter: MonoBehaviour
{
    public Image Fill;

    public float FillAmount
    {
        private get
        {
            return Fill.fillAmount;
        }
        set
        {
            Fill.fillAmount = value;
        }
    }
}
