using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// An annotation pane that can be used to clarify the graph.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class GraphAnnotation : GraphComponent
{
	[SerializeField]
	private Text label;

	private CanvasGroup canvasGroup;

	private Tweener tweener;
	private Coroutine autoFadeCoroutine;

	private bool isVisible;

	/// <summary>
	/// Annotate the specified point with the specified text.
	/// </summary>
	/// <param name="text">Annotation text.</param>
	/// <param name="point">Annotation location.</param>
	/// <param name="fadeOutAfterSeconds">If set to a value, will auto-fade out after the specified amount of seconds.</param>
	public void Annotate(string text, Vector2 point, float? fadeOutAfterSeconds = null)
	{
		label.text = text;
		RectTransform.position = point;

		Show(true);

		if (fadeOutAfterSeconds != null)
		{
			// The earlier timer is stopped so it cannot hide a newer timed note early.
			if (autoFadeCoroutine != null)
			{
				StopCoroutine(autoFadeCoroutine);
			}
			autoFadeCoroutine = this.SafelyStartDelayedCoroutine(fadeOutAfterSeconds.Value, () => Show(false));
		}

		// The layout is rebuilt so the pane resizes to the new text in the same frame.
		LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
	}

	/// <summary>
	/// Clears the annotation.
	/// </summary>
	public void Clear()
	{
		Show(false);
	}

	private void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		// The annotation starts transparent and inactive until the first Annotate.
		canvasGroup.alpha = 0f;
		gameObject.SetActive(false);
	}

	private void Show(bool visible)
	{
		// Repeated calls with the same state do nothing, so a second Annotate while visible does
		// not restart the fade-in.
		if (isVisible == visible)
		{
			return;
		}

		Fade(visible ? 1f : 0f);
		isVisible = visible;
	}

	private void Fade(float alpha)
	{
		if (tweener != null)
		{
			tweener.Kill();
		}

		tweener = canvasGroup.DOFade(alpha, 0.25f);

		// Deactivate the game object after the fade animation is complete.
		if (alpha <= 0f)
		{
			// This deactivation is skipped if a fade-in kills the tween first, so the object stays
			// active.
			tweener.OnComplete(() => gameObject.SetActive(false));
		}
		else
		{
			// If it's fading in - the gameobject is enabled. This is done for the case when we need to
			// position the annotation object before it appears visible to the end user, as to avoid
			// flickering on mobile.
			gameObject.SetActive(true);
		}
	}
}
