/*
 * Runs a guided UI tour. Show stores the steps, resets the blockers and popup, and returns an
 * observable that completes when the tour ends. Each step runs in a coroutine that fades out the
 * previous popup, shows the step's message, runs its action and frames its highlighted object with
 * blockers. A step advances through NextStep, which is either called from outside or triggered
 * once by the step's wait condition. Past the last step the observable completes and the object
 * destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class GuideStepsContent : MonoBehaviour 
{
    /// <summary>
    /// Holds the current step's wait-condition subscription. NextStep clears it so an old condition
    /// cannot fire after the tour moves on, and OnDestroy clears it on teardown.
    /// </summary>
    private readonly CompositeDisposable subscriptions = new CompositeDisposable();

    protected void OnDestroy()
    {
        subscriptions.Clear();
    }

    public enum DialogType
    {
        All,
        /// <summary>
        /// Turns off raycasts on the highlight image so clicks reach the highlighted control
        /// beneath it.
        /// </summary>
        HighlightsClickable
    }

    /// <summary>
    /// Seconds waited for the popup to fade out, and again after the blockers are moved.
    /// </summary>
    private const float TransitionFadeDelay = 0.5f;
    private const float BlockerHorizontalRelief = 20f;
    private const float BlockerVerticalRelief = 20f;

    [SerializeField] private CanvasGroup blockerCanvasGroup;
    [SerializeField] private GuidePopup guidePopup;
    [SerializeField] private RectTransform topBlocker;
    [SerializeField] private RectTransform leftBlocker;
    [SerializeField] private RectTransform rightBlocker;
    [SerializeField] private RectTransform bottomBlocker;
    [SerializeField] private RectTransform centerBlocker;
    [SerializeField] private Image highLightImage;
    [SerializeField] private Button continueButton;

    private List<GuideStep> steps;
    private int stepIndex;
    private Subject<Unit> completeSubject;

    /// <summary>
    /// Null once stepIndex reaches the step count.
    /// </summary>
    public GuideStep CurrentStep { get { return stepIndex < steps.Count ? steps[stepIndex] : null; } }
    public Button ContinueButton { get { return continueButton; } }

    public IObservable<Unit> Show(List<GuideStep> tutorialSteps, GuidePopup.PopupStyle popupStyle = GuidePopup.PopupStyle.SmallDialog, DialogType dialogType = DialogType.All)
    {
        Initialize(tutorialSteps, popupStyle, dialogType);
        // Created after Initialize and before ShowStep, so an empty step list completes and closes
        // the tour inside Show itself.
        completeSubject = new Subject<Unit>();
        ShowStep();
        return completeSubject;
    }

    void Close()
    {
        completeSubject.OnCompleted();
        Destroy(gameObject);
    }

    public void DisposeTutorial()
    {
        Close();
    }

    public void DisableBlockers()
    {
        blockerCanvasGroup.gameObject.SetActive(false);
    }

    private void Initialize(List<GuideStep> tutorialSteps, GuidePopup.PopupStyle popupStyle, DialogType dialogType)
    {
        steps = tutorialSteps;
        stepIndex = 0;

        blockerCanvasGroup.alpha = 0f;
        guidePopup.SetPopupStyle(popupStyle);
        guidePopup.Hide(true);

        if (dialogType == DialogType.HighlightsClickable)
        {
            highLightImage.raycastTarget = false;
        }
    }

    private void ShowStep()
    {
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
        // Drops the previous step's wait-condition subscription before advancing, so a condition
        // that fires later cannot skip a further step.
        subscriptions.Clear();
        if (CurrentStep.PostStepAction != null)
        {
            CurrentStep.PostStepAction();
        }

        continueButton.interactable = false;

        stepIndex++;
        ShowStep();
    }

    private void SetBlockersToHighlight(GameObject highlight)
    {
        blockerCanvasGroup.alpha = CurrentStep.BlockerAlpha;

        var target = highlight.GetComponent<RectTransform>();
        var worldCorners = new Vector3[4];
        target.GetWorldCorners(worldCorners);
        // Averages the four corners to get the target's world centre, where all five blockers are
        // first stacked.
        var position = worldCorners.Aggregate((v, sum) => sum + v) / worldCorners.Length;

        leftBlocker.transform.position = position;
        topBlocker.transform.position = position;
        rightBlocker.transform.position = position;
        bottomBlocker.transform.position = position;
        centerBlocker.transform.position = position;

        float width = target.rect.width + BlockerHorizontalRelief;
        float height = target.rect.height + BlockerVerticalRelief;
        centerBlocker.SetWidth(width);
        centerBlocker.SetHeight(height);
        topBlocker.SetWidth(width);
        bottomBlocker.SetWidth(width);

        // Pushes each side blocker out from the centre by half its own size plus half the gap. For
        // example, a 100x40 target gives a 120x60 gap, so a 300-wide left blocker moves 150 + 60 =
        // 210 left and its right edge meets the gap.
        leftBlocker.SetX(leftBlocker.anchoredPosition.x - leftBlocker.rect.width / 2 - width / 2);
        rightBlocker.SetX(rightBlocker.anchoredPosition.x + rightBlocker.rect.width / 2 + width / 2);
        topBlocker.SetY(topBlocker.anchoredPosition.y + topBlocker.rect.height / 2 + height / 2);
        bottomBlocker.SetY(bottomBlocker.anchoredPosition.y - bottomBlocker.rect.height / 2 - height / 2);
    }

    private void HideBlockers()
    {
        blockerCanvasGroup.alpha = 0f;
    }

    private IEnumerator StepTransition()
    {
        continueButton.gameObject.SetActive(CurrentStep.DoShowContinueButton);
        continueButton.interactable = CurrentStep.DoShowContinueButton;

        // Later steps fade out a visible popup first. The first step instead starts with the popup
        // inactive and placed off screen.
        if (stepIndex > 0)
        {
            if (guidePopup.gameObject.activeSelf)
            {
                guidePopup.Hide();
                yield return new WaitForSeconds(TransitionFadeDelay);
            }
        }
        else
        {
            guidePopup.gameObject.SetActive(false);
            guidePopup.RePosition(null, GetComponent<RectTransform>(), GuideStep.MessagePositionType.OutOfScreen);
        }

        if (!string.IsNullOrEmpty(CurrentStep.Message))
        {
            guidePopup.Show(CurrentStep.Message);
            guidePopup.RePosition(CurrentStep.HighlightedObject, GetComponent<RectTransform>(), CurrentStep.MessagePosition);
        }

        if (CurrentStep.DuringStepAction != null)
        {
            CurrentStep.DuringStepAction();
        }

        if (CurrentStep.IsWaitConditionMet != null)
        {
            // Take(1) advances at most once, and the subscription joins subscriptions so NextStep
            // or OnDestroy can cancel it.
            CurrentStep.IsWaitConditionMet.Take(1).Subscribe(_ => NextStep()).AddTo(subscriptions);
        }

        // Without a highlight the blockers become fully transparent.
        if (CurrentStep.HighlightedObject != null)
        {
            SetBlockersToHighlight(CurrentStep.HighlightedObject);
            yield return new WaitForSeconds(TransitionFadeDelay);
        }
        else
        {
            HideBlockers();
        }
    }
}
