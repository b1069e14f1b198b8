/*
 * Shows one find-note feedback hint at a time at a given position and plays a short fade-and-rise
 * animation for it. ShowHint activates only the feedback object matching the hint type, moves the
 * hint there, then restarts the coroutine. The coroutine fades the container in over 0.15 seconds
 * while lifting it 50 units.
 */
using System.Collections;
using UnityEngine;

public class FindNoteStringHint : MonoBehaviour
{
    private const float TimeToAppear = 0.15f;
    private const float AnimationDistance = 50f;

    public enum HintType
    {
        Invalid = -1,
        Hide,
        Lower,
        Higher,
        Nice,
        Perfect,
        Late,
        Tutorial,
    }

    public RectTransform HintPosition;
    public CanvasGroup HintAnimationContainer;
    public GameObject HigherFeedback;
    public GameObject LowerFeedback;
    public GameObject NiceFeedback;
    public GameObject PerfectFeedback;
    public GameObject LateFeedback;
    public GameObject TutorialFeedback;
    public RectTransform HigherArrow;
    public RectTransform LowerArrow;

    private IEnumerator appearRoutine;

    public void ShowHint(HintType hintType, Vector3 noteHintPos)
    {
        HigherFeedback.SetActive(hintType == HintType.Higher);
        LowerFeedback.SetActive(hintType == HintType.Lower);
        NiceFeedback.SetActive(hintType == HintType.Nice);
        PerfectFeedback.SetActive(hintType == HintType.Perfect);
        LateFeedback.SetActive(hintType == HintType.Late);
        TutorialFeedback.SetActive(hintType == HintType.Tutorial);

        // For Hide every feedback object is off and the position is left where it was.
        if (hintType != HintType.Hide)
        {
            HintPosition.position = noteHintPos;
        }

        // Trigger refresh
        if (appearRoutine != null)
        {
            // Stopping the previous run first keeps two routines from fighting over alpha and
            // position when hints arrive quickly.
            StopCoroutine(appearRoutine);
        }
        appearRoutine = AppearAnimationRoutine();
        StartCoroutine(appearRoutine);
    }

    private IEnumerator AppearAnimationRoutine()
    {
        float t = 0;
        float elapsedTime = 0;

        var hintAnimationRectTransform = HintAnimationContainer.GetComponent<RectTransform>();
        hintAnimationRectTransform.localPosition = Vector3.zero;

        while (t < 1.0f)
        {
            elapsedTime += Time.smoothDeltaTime;
            t = Mathf.Clamp(elapsedTime / TimeToAppear, 0, 1);

            HintAnimationContainer.alpha = t;
            // Lerping from the already-moved position by a growing t makes the rise fast at first;
            // at t 0.5 it covers half of the remaining gap in that frame.
            hintAnimationRectTransform.localPosition = Vector3.Lerp(hintAnimationRectTransform.localPosition,
                                                                    Vector3.up * AnimationDistance,
                                                                    t);
            yield return null;
        }

        hintAnimationRectTransform.localPosition = Vector3.up * AnimationDistance;
    }
}
