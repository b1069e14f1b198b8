/*
 * Drives a microphone level meter. It takes the current exercise song's evaluator and, every 0.05
 * seconds, sets the slider to ten times the mic RMS minus crosstalk, coloured red below 0.05 and
 * green otherwise. The coroutine reschedules itself, and setup stops when no song or evaluator
 * exists.
 */
using Drasaren.WelEvaluator;
using System.Collections;
using UnityEngine;


public class MiniGameMicLevel : MonoBehaviour
{
    public UISlider slider;
    public UISprite sliderImage;

    private ExerciseSong exerSong;
    private WelEvaluator welObject;
    private float redMicValue = 0.05f;
    private float updateEvery_Seconds = 0.05f;

    #region MonoBehaviour

    private void Start()
    {
        Init();
    }

    private void OnEnable()
    {
        StopCoroutine(MicLevel());
        Init();
    }

    #endregion

    private void Init()
    {
        exerSong = LanleTor.Instance.GetExerciseSong();
        if (exerSong == null)
        {
            return;
        }
        welObject = exerSong.GetWelEvaluator();
        if (welObject == null)
        {
            return;
        }
        StartCoroutine(MicLevel());
    }

    private IEnumerator MicLevel()
    {
        yield return new WaitForSeconds(updateEvery_Seconds);
        // Example: an RMS of 0.004 gives 0.04, which is below 0.05, so the meter shows red.
        SetLevel(welObject.RmsMicMinusCrosstalk * 10f);
        StartCoroutine(MicLevel());
    }

    private void SetLevel(float level)
    {
        slider.value = level;
        if (slider.value < redMicValue)
        {
            sliderImage.color = MiniGame.redMic;
            return;
        }
        sliderImage.color = MiniGame.greenMic;
    }

}
