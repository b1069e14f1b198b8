using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Page that shows a guide and highlights parts of the screen based on what the user must click.
/// </summary>
public class GuideMenuPage : AnimatedMenuPage<GuideMenuPage> {
    /// <summary>
    /// The delay needed when transitioning between steps.
    /// </summary>
    private const float TransitionFadeDelay = .5f;

    /// <summary>
    /// The delay needed when highlighting between different elements.
    /// </summary>
    private const float HighlightFadeDelay = .5f;

    /// <summary>
    /// The amount of width added horizontally on each side of the center blocker.
    /// </summary>
    private const float BlockerHorizontalRelief = 20;

    #region Unity Editor Fields
    /// <summary>
    /// Reference to the background blocker game object.
    /// </summary>
    [SerializeField]
    CanvasGroup blockerCanvasGroup;

    /// <summary>
    /// Reference to the help bubble object.
    /// </summary>
    [SerializeField]
    GuidePopup guidePopup;

    /// <summary>
    /// Reference to the text element.
    /// </summary>
    [SerializeField]
    GameObject textElement;

    /// <summary>
    /// Reference to the visible top rectangle.
    /// </summary>
    [SerializeField]
    RectTransform topBlocker;

    /// <summary>
    /// Reference to the visible left rectangle.
    /// </summary>
    [SerializeField]
    RectTransform leftBlocker;

    /// <summary>
    /// Reference to the visible right rectangle.
    /// </summary>
    [SerializeField]
    RectTransform rightBlocker;

    /// <summary>
    /// Reference to the visible bottom rectangle.
    /// </summary>
    [SerializeField]
    RectTransform bottomBlocker;

    /// <summary>
    /// Reference to the visible center rectangle.
    /// </summary>
    [SerializeField]
    RectTransform centerBlocker;

    /// <summary>
    /// Reference to the image for the center blocker.
    /// </summary>
    [SerializeField]
    Image centerBlockerImage;

    /// <summary>
    /// Reference to the continue button.
    /// </summary>
    [SerializeField]
    Button continueButton;

    /// <summary>
    /// Reference to the yes button.
    /// </summary>
    [SerializeField]
    Button yesButton;

    /// <summary>
    /// Reference to the no button.
    /// </summary>
    [SerializeField]
    Button noButton;
    #endregion

    #region Instance Fields
    /// <summary>
    /// List of steps to perform in the tutorial
    /// </summary>
    List<GuideStep> steps;

    /// <summary>
    /// The step the tutorial is currently on
    /// </summary>
    int stepIndex;
    #endregion

    /// <summary>
    /// Instantiates a guide menu page and shows its instance
    /// </summary>
    /// <param name="helpInstancesList">A list of help instances that instruct the user on how to progress through the page's buttons</param>
    public static void Show(List<GuideStep> helpInstancesList) {
        CreateInstance();
        Instance.Open();
        // The page has to be opened before its steps and prompt are set.
        Instance.ShowHelpInstance(helpInstancesList);
    }

    #region GuideMenuPage Handlers
    /// <summary>
    /// Handles a start tour yes click.
    /// </summary>
    public void HandleStartTourClick() {
        MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK);
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);

        // The intro text and continue button are hidden until the first step finishes its
        // transition.
        textElement.gameObject.SetActive(false);
        continueButton.interactable = false;

        stepIndex = 0;

        // The offer prompt dims to 0.65. The tour itself runs at full blocker alpha.
        CanvasGroupAnimations.FadeTo(blockerCanvasGroup, 1.0f);
        ShowStep();
    }

    /// <summary>
    /// Handles a no to the tour offer.
    /// </summary>
    public void HandleNoTourClick() {
        // Declining closes the page without showing any step.
        Close();
    }

    /// <summary>
    /// Handles a continue tooltip click.
    /// </summary>
    public void HandleContinueClick() {
        // Disable this button while we are fading out.
        continueButton.interactable = false;
        // If this pushes the index past the last step, ShowStep closes the page and no coroutine
        // starts.
        stepIndex += 1;
        ShowStep();
    }
    #endregion

    #region Helper Functions
    /// <summary>
    /// Shows the initial prompt for the help instances
    /// </summary>
    /// <param name="helpInstances">Thelist of help instances to show</param>
    private void ShowHelpInstance(List<GuideStep> helpInstances) {
        steps = helpInstances;
        // Only the yes and no buttons are shown for the offer. Continue appears once the first
        // step is in place.
        continueButton.gameObject.SetActive(false);
        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(true);

        CanvasGroupAnimations.FadeTo(blockerCanvasGroup, 0.65f);
    }

    /// <summary>
    /// Shows the current step in the tutorial.
    /// </summary>
    private void ShowStep() {
        // This also covers an empty step list. Starting the tour then closes the page at once. A
        // null list would throw here.
        if (this.stepIndex >= this.steps.Count) {
            Close();
            return;
        }

        StartCoroutine(StepTransition());
    }

    /// <summary>
    /// Sets the screen blockers to highlight the given game object.
    /// </summary>
    /// <param name="target">Target.</param>
    private void SetBlockersToHighlight(GameObject target) {
        RectTransform targetRectTransform = target.GetComponent<RectTransform>();

        // Every blocker is first centred on the target. The offsets below are then measured from
        // that centre, so this has to run before any SetPos call.
        leftBlocker.transform.position = targetRectTransform.transform.position;
        topBlocker.transform.position = targetRectTransform.transform.position;
        rightBlocker.transform.position = targetRectTransform.transform.position;
        bottomBlocker.transform.position = targetRectTransform.transform.position;
        centerBlocker.transform.position = targetRectTransform.transform.position;

        // The relief is added once to the full width, so only half of it shows on each side. A
        // 100-wide target gives a 120-wide opening. The height gets no relief.
        float bWidth = targetRectTransform.rect.width + BlockerHorizontalRelief;
        float bHeight = targetRectTransform.rect.height;

        UIRectTransformUtility.SetSizeDeltaX(centerBlocker, bWidth);
        UIRectTransformUtility.SetSizeDeltaY(centerBlocker, bHeight);

        // Top and bottom blockers take the opening's width so they cover only the column above and
        // below it. The left and right blockers cover the full height beside it.
        UIRectTransformUtility.SetSizeDeltaX(topBlocker, bWidth);
        UIRectTransformUtility.SetSizeDeltaX(bottomBlocker, bWidth);

        // Each side blocker starts centred on the target, so it moves outward by half its own size
        // plus half the opening. Example: a 100-wide target gives a 120-wide opening, and a
        // 300-wide left blocker shifts left by 150 + 60 = 210, so its right edge meets the
        // opening's left edge.
        UIRectTransformUtility.SetLocalPositionX(leftBlocker, leftBlocker.anchoredPosition.x - leftBlocker.rect.width / 2 - bWidth / 2);
        UIRectTransformUtility.SetLocalPositionX(rightBlocker, rightBlocker.anchoredPosition.x + rightBlocker.rect.width / 2 + bWidth / 2);
        UIRectTransformUtility.SetLocalPositionY(topBlocker, topBlocker.anchoredPosition.y + topBlocker.rect.height / 2 + bHeight / 2);
        UIRectTransformUtility.SetLocalPositionY(bottomBlocker, bottomBlocker.anchoredPosition.y - bottomBlocker.rect.height / 2 - bHeight / 2);
    }
    #endregion

    #region Coroutines
    /// <summary>
    /// Performs the transition between pages of the tutorial.
    /// </summary>
    /// <returns>The transition.</returns>
    IEnumerator StepTransition() {
        // Hide the guide popup, it is reused
        this.guidePopup.Hide(false);

        // The first step has no earlier highlight to fade out, so it skips this wait.
        if (this.stepIndex > 0) {
            yield return new WaitForSeconds(TransitionFadeDelay);
        }

        // The blockers and popup have to be placed before the highlight delay. The continue button
        // only comes back after that delay.
        this.SetBlockersToHighlight(this.steps[this.stepIndex].HighlightedObject);
        this.guidePopup.Show(this.steps[this.stepIndex].Message);
        // reposition the guide popup and set ancesstor
        this.guidePopup.RePosition(this.steps[this.stepIndex].HighlightedObject, this.Content.GetComponent<RectTransform>(), this.steps[this.stepIndex].MessagePosition);

        yield return new WaitForSeconds(HighlightFadeDelay);

        this.continueButton.gameObject.SetActive(true);
        // Continue presses are only re-enabled here, once the new step is on screen, so one step's
        // transition is never started while another is still running.
        this.continueButton.interactable = true;
    }
    #endregion
}
