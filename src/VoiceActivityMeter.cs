/*
 * A meter whose image fill amount shows the voice activity level.
 */
using UnityEngine;
using UnityEngine.UI;

public class VoiceActivityMeter : MonoBehaviour
{
    public Image Fill;

    public float FillAmount { private get { return Fill.fillAmount; } set { Fill.fillAmount = value; } }
}
