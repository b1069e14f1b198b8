/*
 * Switches an audio-alignment panel between a general info text and a readout of how far the audio
 * was moved, and writes a signed offset into that readout. Switching back to the info text also
 * clears the readout, so an old offset is not shown the next time it appears.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlignAudioInfoTextControls : MonoBehaviour
{
    [SerializeField] Text InfoText;

    [SerializeField] GameObject AudioMoveAmountObject;
    [SerializeField] Text AudioMoveAmountText;


    public void ShowAlignAudioInfoTextMode(bool showMoveAmount)
    {
        if (showMoveAmount)
        {
            InfoText.gameObject.SetActive(false);
            AudioMoveAmountObject.gameObject.SetActive(true);
        }
        else
        {
            AudioMoveAmountText.text = string.Empty;
            InfoText.gameObject.SetActive(true);
            AudioMoveAmountObject.gameObject.SetActive(false);
        }
    }

    public System.TimeSpan AudioMoveAmount // for code guide: AudioMoveAmount TimeSpan
    {
        set
        {
            // The sign is read before Duration() makes the value positive; for example, -1.5 s
            // gives "-1.500".
            string negativeMinus = value.TotalSeconds < 0 ? "-" : string.Empty;
            var audioTime = value.Duration();
            AudioMoveAmountText.text = string.Format(negativeMinus + "{0:0}.{1:000}", audioTime.Seconds, audioTime.Milliseconds);
        }
    }
}
