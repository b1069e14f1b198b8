/*
 * Scales a UI element toward a hover, press or resting scale on pointer events, and can also tint
 * every child Graphic by a multiplier of its cached base color. Each handler stops the running
 * coroutine before starting a new one, so only one transition runs at a time and it starts from
 * wherever the last one stopped. ChangeGraphicColor lets other code recolor a graphic and update
 * the cached base color too, so the next transition does not bring the old color back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonAnimator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	public Vector3 hoverScale = new Vector3(1.06f, 1.06f, 1f);
	public Vector3 pressScale = new Vector3(0.98f, 0.98f, 1f);
	public bool changeColor;
	public float transitionSpeed = 10f;
	public float colorMultiplier = 1.1f;

	/// <summary>
	/// Resting scale, read from localScale on first initialization; exit, and release without
	/// hover, return here, and targets equal to it turn the color multiplier off.
	/// </summary>
	private Vector3 initialScale = Vector3.one;
	private IEnumerator scalingRoutine;
	private Graphic[] graphics;
	private Dictionary<Graphic, Color> initialColors;
	private Dictionary<Graphic, Color> currentColors;
	private float targetColorMultiplier;
	private bool hover;
	private bool isInitialized;

	private void Awake()
	{
		InitializeColors();
	}

	public void InitializeColors()
	{
		// ChangeGraphicColor may call this before Awake, so the guard makes the first call the
		// only one that does anything.
		if (isInitialized)
		{
			return;
		}
		initialScale = transform.localScale;
		if (changeColor)
		{
			initialColors = new Dictionary<Graphic, Color>();
			currentColors = new Dictionary<Graphic, Color>();
			//Cache colors and register graphics
			graphics = GetComponentsInChildren<Graphic>(true);
			// The true argument includes inactive children, so graphics that are hidden at this
			// point are still tinted later.
			foreach (var graphic in graphics)
			{
				initialColors.Add(graphic, graphic.color);
			}
		}
		isInitialized = true;
	}

	public static void ChangeGraphicColor(Graphic graphic, Color32 newColor)
	{
		graphic.color = newColor;
		var animator = graphic.GetComponent<ButtonAnimator>();
		if (animator == null)
		{
			// If the graphic has no animator of its own, the first animator found in its parents
			// is used.
			var animators = graphic.GetComponentsInParent<ButtonAnimator>(true);
			if (animators != null && animators.Length > 0)
			{
				animator = animators[0];
			}
		}
		if (animator != null)
		{
			if (animator.changeColor)
			{
				if (!animator.isInitialized)
				{
					animator.InitializeColors();
				}
				// The indexer adds or overwrites the entry, so the next transition blends toward
				// newColor and not toward the color cached before.
				animator.initialColors[graphic] = newColor;
			}
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		hover = true;
		StopScaling();
		scalingRoutine = ScaleRoutine(hoverScale);
		StartCoroutine(scalingRoutine);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		hover = false;
		StopScaling();
		scalingRoutine = ScaleRoutine(initialScale);
		StartCoroutine(scalingRoutine);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		StopScaling();
		scalingRoutine = ScaleRoutine(pressScale);
		StartCoroutine(scalingRoutine);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		StopScaling();
		// After release, the target is the hover scale while the pointer is still over the
		// element, and the resting scale otherwise.
		scalingRoutine = ScaleRoutine(hover ? hoverScale : initialScale);
		StartCoroutine(scalingRoutine);
	}

	public void ScaleToOneAndDisable()
	{
		StopScaling();
		// The target is initialScale, the scale captured at initialization, and the component
		// disables itself once this routine finishes.
		scalingRoutine = ScaleRoutine(initialScale, true);
		StartCoroutine(scalingRoutine);
	}

	private void StopScaling()
	{
		if (scalingRoutine != null)
		{
			// Stopping by the stored IEnumerator halts the transition mid-way, leaving scale and
			// colors where they were.
			StopCoroutine(scalingRoutine);
		}
	}

	private IEnumerator ScaleRoutine(Vector3 targetScale, bool disableOnComplete = false)
	{
		if (changeColor)
		{
			currentColors.Clear();
			// Hover and press both use colorMultiplier, while the resting target blends back to
			// the unmultiplied base color.
			if (targetScale != initialScale)
			{
				targetColorMultiplier = colorMultiplier;
			}
			else
			{
				targetColorMultiplier = 1f;
			}
			//Cache current colors
			foreach (var graphic in graphics)
			{
				// Current colors are the blend start, so an interrupted transition continues
				// smoothly from what is on screen.
				currentColors.Add(graphic, graphic.color);
			}
		}
		var initial = transform.localScale;
		float t = 0.0f;
		while (t < 1.0f)
		{
			// With transitionSpeed 10 at 60 fps, t grows by about 0.167 per frame, so the
			// transition takes about 6 frames; the clamp makes the last step land exactly on the
			// target.
			t += Time.smoothDeltaTime * transitionSpeed;
			t = Mathf.Clamp(t, 0.0f, 1.0f);
			var current = Vector3.Lerp(initial, targetScale, t);
			transform.localScale = current;
			if (changeColor)
			{
				foreach (var graphic in graphics)
				{
					var initialColor = currentColors[graphic];
					var targetColor = initialColors[graphic];
					// Multiplying a Color by a float scales alpha as well as RGB.
					var currentColor = Color.Lerp(initialColor, targetColor * targetColorMultiplier, t);
					graphic.color = currentColor;
				}
			}
			yield return null;
		}
		if (disableOnComplete)
		{
			enabled = false;
		}
	}
}
