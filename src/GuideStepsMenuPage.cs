/*
 * Runs a guided tour over the UI. Each step dims the screen except a hole around one object, shows
 * a message popup beside it and waits for the continue button. Show opens the singleton page,
 * resets the step list and returns an observable that completes when the page closes, either after
 * the last step or through Hide. Each step runs in the StepTransition coroutine, which hides the
 * previous popup, optionally invokes the step's action and places the blockers. Only then does it
 * make the continue button interactable. Steps without a highlighted object are skipped by calling
 * NextStep straight away.
 */
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GuideStepsMenuPage : MenuPage<GuideStepsMenuPage>
{
    private const float TransitionFadeDelay = 0.5f;
    /// <summary>
    /// Padding added to the highlighted object's size, so the hole is 20 units wider and taller
    /// than the object.
    /// </summary>
    private const float BlockerHorizontalRelief = 20f;
    private const float BlockerVerticalRelief = 20f;
    
    [SerializeField] private CanvasGroup blockerCanvasGroup;
    [SerializeField] private GuidePopup guidePopup;
    [SerializeField] private RectTransform topBlocker;
    [SerializeField] private RectTransform leftBlocker;
    [SerializeField] private RectTransform rightBlocker;
    [SerializeField] private RectTransform bottomBlocker;
    [SerializeField] private RectTransform centerBlocker;
    [SerializeField] private Button continueButton;

    private List<GuideStep> steps;
    private int stepIndex;

    private Subject<Unit> completeSubject;

    public static IObservable<Unit> Show(List<GuideStep> steps)
    {
        CreateInstance();
        Instance.Open();

        // Created before ShowStep because an empty step list makes ShowStep call Close at once,
        // which completes this subject.
        Instance.completeSubject = new Subject<Unit>();

        Instance.Initizalize(steps);
        Instance.ShowStep();

        return Instance.completeSubject;
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    protected override void Close()
    {
        // Completion is signalled before the base close, whether the tour ran to the end or Hide
        // was called.
        completeSubject.OnCompleted();
        base.Close();
    }

    private void Initizalize(List<GuideStep> steps)
    {
        this.steps = steps;
        stepIndex = 0;

        blockerCanvasGroup.SetActive(0f);

        guidePopup.Hide(true);
    }

    private void ShowStep()
    {
        // The button stays locked during each transition; only StepTransition enables it again,
        // once the popup is placed.
        continueButton.interactable = false;

        if (stepIndex >= steps.Count)
        {
            Close();
            return;
        }

        StartCoroutine(StepTransition());
    }

    public void NextStep()
    {
        continueButton.interactable = false;

        stepIndex++;
        ShowStep();
    }

    private void SetBlockersToHighlight(GameObject element)
    {
        blockerCanvasGroup.SetActive(1f);

        var rectTransform = element.GetComponent<RectTransform>();

        Vector3[] worldCorners = new Vector3[4];
        rectTransform.GetWorldCorners(worldCorners);

        // The average of the four world corners gives the element's centre.
        Vector3 worldCenter = worldCorners.Aggregate((prev, next) => next + prev) / worldCorners.Length;

        // All five blockers start at the centre; the offsets below push the outer four out from
        // it.
        leftBlocker.transform.position = worldCenter;
        topBlocker.transform.position = worldCenter;
        rightBlocker.transform.position = worldCenter;
        bottomBlocker.transform.position = worldCenter;
        centerBlocker.transform.position = worldCenter;

        float horizontalSize = rectTransform.rect.width + BlockerHorizontalRelief;
        float verticalSize = rectTransform.rect.height + BlockerVerticalRelief;

        centerBlocker.SetWidth(horizontalSize);
        centerBlocker.SetHeight(verticalSize);

        // Top and bottom take the hole's width; left and right keep their own size.
        topBlocker.SetWidth(horizontalSize);

        bottomBlocker.SetWidth(horizontalSize);

        // Moves the left blocker left by half its own width plus half the hole width, so its right
        // edge meets the hole: a 400-wide blocker and a 120-wide hole give a shift of 260.
        leftBlocker.SetAnchoredPositionX(leftBlocker.anchoredPosition.x - leftBlocker.rect.width / 2f - horizontalSize / 2f);

        rightBlocker.SetAnchoredPositionX(rightBlocker.anchoredPosition.x + rightBlocker.rect.width / 2f + horizontalSize / 2f);

        topBlocker.SetAnchoredPositionY(topBlocker.anchoredPosition.y + topBlocker.rect.height / 2f + verticalSize / 2f);

        bottomBlocker.SetAnchoredPositionY(bottomBlocker.anchoredPosition.y - bottomBlocker.rect.height / 2f - verticalSize / 2f);
    }

    private IEnumerator StepTransition()
    {
        // After the first step, the old popup is hidden and given TransitionFadeDelay; the first
        // step only waits one frame.
        if (stepIndex > 0)
        {
            guidePopup.Hide();

            yield return new WaitForSeconds(TransitionFadeDelay);
        }
        else
        {
            yield return null;
        }
        
        if (steps[stepIndex].HighlightedObject != null)
        {
            if (steps[stepIndex].Action != null)
            {
                steps[stepIndex].Action.Invoke();

                // A step can ask for 1.5 seconds after its action before the highlight is placed.
                if (steps[stepIndex].DelayActionInvoke)
                {
                    yield return new WaitForSeconds(1.5f);
                }
                
            }

            SetBlockersToHighlight(steps[stepIndex].HighlightedObject);

            guidePopup.Show(steps[stepIndex].Message);
            guidePopup.RePosition(steps[stepIndex].HighlightedObject, GetComponent<RectTransform>(), steps[stepIndex].MessagePosition);

            yield return new WaitForSeconds(TransitionFadeDelay);

            continueButton.gameObject.SetActive(true);
            continueButton.interactable = true;
        }
        else
        {
            // Steps with nothing to highlight are skipped, along with their Action.
            NextStep();
        }
    }
}
