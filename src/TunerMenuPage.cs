/*
 * Concrete tuner page. ShowTutorial opens it as onboarding, then narrows the content and buttons
 * and hides the objects listed for the tutorial; Hide closes it.
 */
using UnityEngine;
using UniRx;

public class TunerMenuPage :TunerMenuPage<TunerMenuPage>
{
	public new static IObservable<Unit> ShowTutorial()
	{
		return ShowAndObserve(TunerUIType.Onboarding)
			   .Do(_ => {
                    SetAnchors(Instance.Content.transform as RectTransform);
					SetAnchors(Instance.Buttons.transform as RectTransform);

					foreach (var disableInTutorial in Instance.disableInTutorial)
					{
						disableInTutorial.SetActive(false);
					}
				}, _ => {});
	}

	public new static void Hide()
	{
		TunerMenuPage<TunerMenuPage>.HideInstance();
	}
}
