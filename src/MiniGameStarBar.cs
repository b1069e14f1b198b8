/*
 * Shows mini-game progress on a slider with four star-threshold markers, driven only by static
 * events from MiniGameLickLogic. SetStars should arrive first, because it stores the min and max
 * that scale every later progress score into 0..1. SetValueForce snaps the bar to a score, while
 * SetValue animates toward it in timed steps through the shared currentValue, newestValue and
 * stepValue fields.
 */
using UnityEngine;
using System.Collections;
using static MiniGame;

public class MiniGameStarBar : MonoBehaviour {

    public UISlider slider;
    public GameObject[] starLines;
    public UISprite bar;

    private float newestValue;
    private float currentValue;

    private float stepValue;

    private MiniGame.StarThresholds starsBar;

    void Awake () {
        MiniGameLickLogic.OnSetStarts += SetStars;
        MiniGameLickLogic.OnSetProgress_Force += SetValueForce;
        MiniGameLickLogic.OnSetProgress += SetValue;
    }

    /// <summary>
    /// Unsubscribing keeps the static events from calling into a destroyed bar.
    /// </summary>
    void OnDestroy() {
        MiniGameLickLogic.OnSetStarts -= SetStars;
        MiniGameLickLogic.OnSetProgress_Force -= SetValueForce;
        MiniGameLickLogic.OnSetProgress -= SetValue;
    }

    void SetStars (MiniGame.StarThresholds _starsBar) {
        starsBar = _starsBar;
        //3 stars + golden star
        int starVal = 0;
        for (var i = 0; i < 4; i++) {
            switch (i) {
            case 0:
                starVal = starsBar.star1;
                break;
            case 1:
                starVal = starsBar.star2;
                break;
            case 2:
                starVal = starsBar.star3;
                break;
            case 3:
                starVal = starsBar.starGold;
                break;
            }
            float starFraction = ConvertPercentToValue (starVal, starsBar.minSpeed, starsBar.maxSpeed);
            // With width 232 and starFraction 0.5 the marker sits at 32 + 100 - 14.4 = 117.6; at
            // starFraction 0 it sits at 32.
            starLines [i].transform.localPosition = new Vector3 (32 + (starFraction * (bar.width - 32) - 32 * starFraction * 0.9f), 0, 0);
            // A marker whose threshold lands at or left of zero, or past the bar's width, is
            // hidden.
            if (starLines [i].transform.localPosition.x <= 0 || starLines [i].transform.localPosition.x > bar.width) {
                starLines [i].gameObject.SetActive (false);
            } else {
                starLines [i].gameObject.SetActive (true);
            }
        }
    }

    void SetValueForce (int progress) {
        float newValue = ConvertPercentToValue (progress, starsBar.minSpeed, starsBar.maxSpeed);
        currentValue = newValue;
        newestValue = newValue;
        slider.value = newValue;
        // With a zero step, any later IncreaseValue tick ends at once on the target.
        stepValue = 0;
    }

    void SetValue (int progress) {
        float newValue = ConvertPercentToValue (progress, starsBar.minSpeed, starsBar.maxSpeed);
        // The animation starts from the previous target, not from wherever a running animation had
        // reached.
        currentValue = newestValue;
        newestValue = newValue;
        // Each tick moves 5% of the gap, so about 20 ticks of 0.05 s; going from 0.2 to 0.6 gives
        // a step of 0.02.
        stepValue = (newestValue - currentValue) * 0.05f;
        StartCoroutine (IncreaseValue());
    }

    IEnumerator IncreaseValue () {
        yield return new WaitForSeconds (0.05f);
        currentValue += stepValue;
        slider.value = currentValue;
        // Repeats while more than half a step short of the target, then lands exactly on it; with
        // a negative step this test fails after one tick.
        if (currentValue < newestValue - stepValue * 0.5f) {
            StartCoroutine (IncreaseValue());
        } else {
            currentValue = newestValue;
            slider.value = newestValue;
        }
    }

    float ConvertPercentToValue (int progress, int minVal, int maxVal) {
        // Maps a raw score into the 0..1 slider range, e.g. min 10, max 30, progress 20 gives 0.5.
        return (progress - minVal) / ((maxVal - minVal) * 1f);
    }
}
