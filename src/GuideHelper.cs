/*
 * Places a GuideStepsContent overlay inside a menu page and runs guide or tutorial steps on it,
 * using the GuideStepsContent field as the template passed to the page's InstantiateAndPrepare.
 * Each attach method creates the instance and zeroes its offsets first.
 * AttachGuideToMenuPageWithoutSteps returns the bare instance so the static
 * ShowTutorialStepsOnGuide can start steps on it later.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UniRx;

public class GuideHelper : ScriptableObject
{
    public GuideStepsContent GuideStepsContent;
    public IObservable<Unit> AttachGuideStepsToMenuPage(MenuPage page, List<GuideStep> guideSteps, GuidePopup.GuidePopupType guidePopupType = GuidePopup.GuidePopupType.SmallDialog) {
        var guideStepsContent = page.InstantiateAndPrepare(GuideStepsContent, false);
        var rectTransform = guideStepsContent.GetComponent<RectTransform>();
        // Zeroing both offsets puts the rect's edges exactly on its anchors, so with stretched
        // anchors the overlay covers the whole page.
        rectTransform.offsetMin = new Vector2(0f, 0f);
        rectTransform.offsetMax = new Vector2(0f, 0f);
        return guideStepsContent.Show(guideSteps, guidePopupType);
    }

    public IObservable<Unit> AttachTutorialToMenuPage(MenuPage page, Tutorial tutorial,
    GuidePopup.GuidePopupType guidePopupType = GuidePopup.GuidePopupType.SmallDialog,
    GuideStepsContent.BackgroundType backgroundType = GuideStepsContent.BackgroundType.All) {
        var guideStepsContent = page.InstantiateAndPrepare(GuideStepsContent, false);
        var rectTransform = guideStepsContent.GetComponent<RectTransform>();
        rectTransform.offsetMin = new Vector2(0f, 0f);
        rectTransform.offsetMax = new Vector2(0f, 0f);
        // Polls every frame until a GuidePopup exists under the page, then shows the tutorial
        // steps. The returned observable emits one Unit when the popup is found, not when the
        // steps finish.
        return Observable.EveryUpdate()
        .Select(t=> page.GetComponentInChildren<GuidePopup>())
        .Where(guidePopup=> guidePopup != null)
        .Take(1)
        .DoOnCompleted(()=> {
            guideStepsContent.Show(tutorial.Steps, guidePopupType, backgroundType);
        })
        .AsSingleUnitObservable();
    }

    public GuideStepsContent AttachGuideToMenuPageWithoutSteps(MenuPage page) {
        var guideStepsContent = page.InstantiateAndPrepare(GuideStepsContent, false);
        var rectTransform = guideStepsContent.GetComponent<RectTransform>();
        rectTransform.offsetMin = new Vector2(0f, 0f);
        rectTransform.offsetMax = new Vector2(0f, 0f);
        return guideStepsContent;
    }

    public static IObservable<Unit> ShowTutorialStepsOnGuide(GuideStepsContent guideStepsContent, Tutorial tutorial,  GuidePopup.GuidePopupType guidePopupType = GuidePopup.GuidePopupType.SmallDialog) {
        return guideStepsContent.Show(tutorial.Steps, guidePopupType);
    }
}
