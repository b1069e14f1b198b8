/*
 * Creates the guide steps overlay under a menu page and starts it.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public static class GuideStepsPresenter
{
	public static IObservable<Unit> ShowSteps (MenuPage page, List<GuideStep> steps)
	{
		var guideStepsContent = InstantiateExtensions.InstantiateAndPrepare<GuideStepsContent>(page, SingletonBehaviour<MenuManager>.Instance.GuideStepsContent);
		var rectTransform = guideStepsContent.GetComponent<RectTransform>();

		rectTransform.offsetMin = new Vector2(0, 0);
		// With both offsets at zero the rect exactly fills the area its anchors define.
		rectTransform.offsetMax = new Vector2(0, 0);

		// The returned observable completes after the last step closes.
		return guideStepsContent.Show(steps);
	}
}
