using DG.Tweening;
using UnityEngine;

/// <summary>
/// This is a generic progress bar step for GenericDigitalProgressBar.
/// When it is set to be visible/hidden through Toggle() it fades in/out.
/// </summary>
public class GenericDigitalProgressBarStep : MonoBehaviour
{
	private CanvasGroup canvasGroup;
	private Tweener tweener;

	/// <summary>
	/// Whether this progress bar step is visible.
	/// </summary>
	private bool isVisible = true;

	/// <summary>
	/// Toggle whether this step should be visible or invisible at the end of its current transition, if any.
	/// </summary>
	public void Toggle(bool toVisible, bool animate = true)
	{
		// A repeated request for the same state is ignored, so a running fade is not restarted.
		if (toVisible == isVisible)
		{
			return;
		}

		OnToggled(toVisible, animate);
		isVisible = toVisible;
	}

	/// <summary>
	/// Called when Toggle() is called and the visibility state changes.
	/// </summary>
	protected virtual void OnToggled(bool toVisible, bool animate)
	{
		// Without a CanvasGroup, visibility is plain activation and there is no fade.
		if (canvasGroup == null)
		{
			// Cant do any animations, just toggle it.
			gameObject.SetActive(toVisible);
		}
		else if (!animate)
		{
			// Dont animate, directly toggle.
			gameObject.SetActive(true);
			canvasGroup.alpha = toVisible ? 1 : 0;
		}
		else
		{
			if (tweener != null)
			{
				// Kill(false) stops the previous fade where it is instead of snapping it to its
				// end, so the new fade starts from the current alpha.
				tweener.Kill(false);
			}

			tweener = canvasGroup.DOFade(toVisible ? 1 : 0, 0.25f);
		}
	}

	private void Awake()
	{
        canvasGroup = GetComponent<CanvasGroup>();

        // Steps start out visible, so the first Toggle(false) is what hides one.
        if (isVisible)
        {
            gameObject.SetActive(true);
        }
    }
}
