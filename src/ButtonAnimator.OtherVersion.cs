/*
 * Animates a UI element's scale, and optionally the colours of every Graphic beneath it, when the
 * pointer enters, exits, presses or releases it. Each pointer handler stops the running coroutine
 * and starts ScaleRoutine toward a new target. ScaleRoutine lerps from whatever scale and colours
 * are current, so an interrupted transition continues smoothly. Initialize records the resting
 * scale, the pivot and, when changeColor is set, each graphic's base colour. The static
 * ChangeGraphicColor keeps those base colours in step when other code recolours a graphic. The
 * pivot is centred while scaling and is restored when a routine ends or the component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

public class ButtonAnimator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	public Vector3 hoverScale = new Vector3(1.06f, 1.06f, 1);
	public Vector3 pressScale = new Vector3(0.98f, 0.98f, 1);

	public float transitionSpeed = 10;
	public bool changeColor;

	// animation editable variables
	public float colorMultiplier = 1.1f;
	
	/// <summary>
	/// Handle of the running scale coroutine, kept so the next pointer event can stop it before
	/// starting another.
	/// </summary>
	IEnumerator scalingRoutine;

	List<Graphic> graphics;
	Dictionary<Graphic, Color> initialColors;
	/// <summary>
	/// Colours captured at the start of each ScaleRoutine, used as the lerp start points.
	/// </summary>
	Dictionary<Graphic, Color> currentColors;
	float targetColorMultiplier;
	/// <summary>
	/// True while the pointer is over the element, so a release returns to hoverScale instead of
	/// initialScale.
	/// </summary>
	bool hover;
	private bool isInitialized = false;
	/// <summary>
	/// Vector3.zero marks the resting scale as not yet captured.
	/// </summary>
	private Vector3 initialScale = Vector3.zero;
	RectTransform rectTransform;
	Vector2 initialPivot;

	void Awake()
	{
		Initialize();
	}

	private void OnDisable()
	{
		rectTransform.SetAncorPivotKeepPos(initialPivot);
	}

	void Initialize()
	{
		// Initialize can run from Awake or earlier from ChangeGraphicColor, and this guard makes
		// any later call do nothing.
		if (isInitialized) return;

		if (initialScale == Vector3.zero)
		{
			initialScale = this.transform.localScale;
		}

		rectTransform = (RectTransform)transform;

		initialPivot = rectTransform.pivot;

		if (changeColor)
		{
			initialColors = new Dictionary<Graphic, Color>();
			currentColors = new Dictionary<Graphic, Color>();

			// includeInactive is true, so graphics on disabled children are tracked too.
			graphics = GetComponentsInChildren<Graphic>(true).ToList();

			InitializeColors();
		}

		isInitialized = true;
	}

	public void InitializeColors()
    {
		if (initialColors != null)
        {
			initialColors.Clear();

			// Destroyed Unity objects compare equal to null, so they are dropped before their
			// colours are read.
			graphics.RemoveAll(item => item == null);

			foreach (var graphic in graphics)
			{
				initialColors.Add(graphic, graphic.color);
			}
		}	
	}

	public static void ChangeGraphicColor(Graphic graphic, Color32 color)
	{
		graphic.color = color;

		// Looks on the graphic's own object first, then takes the first animator returned by
		// GetComponentsInParent.
		var animator = graphic.GetComponent<ButtonAnimator>();
		if (animator == null)
		{
			var parentAnimators = graphic.GetComponentsInParent<ButtonAnimator>(true);
			if (parentAnimators != null && parentAnimators.Length > 0) animator = parentAnimators[0];
		}
        if (animator != null && animator.changeColor)
		{
			if (!animator.isInitialized)
			{
				animator.Initialize();
			}
			// Recording the new colour as the base makes the next tint start from it rather than
			// from the old colour.
			animator.initialColors[graphic] = color;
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

		// Pointer up goes back to the hover scale if the pointer is still over the element, and
		// otherwise to the resting scale.
		scalingRoutine = ScaleRoutine(hover ? hoverScale : initialScale);
		StartCoroutine(scalingRoutine);
	}

	/// <summary>
	/// Returns to the resting scale, then disables this component once the routine finishes.
	/// </summary>
	public void ScaleToOneAndDisable()
	{
		StopScaling();

		scalingRoutine = ScaleRoutine(initialScale, disableAfterScale: true);
		StartCoroutine(scalingRoutine);
	}

	void StopScaling()
	{
		if (scalingRoutine != null)
		{
			StopCoroutine(scalingRoutine);
		}
	}

	IEnumerator ScaleRoutine(Vector3 scaleTarget, bool disableAfterScale = false)
	{
		// Scale acts about the pivot, so centring it makes the element grow and shrink around its
		// middle.
		rectTransform.SetAncorPivotKeepPos(new Vector2(0.5f, 0.5f));
		if (changeColor)
		{
			currentColors.Clear();

			// Any target other than the resting scale, pressScale included, tints by
			// colorMultiplier, while returning to rest uses 1. With the default 1.1, a base colour
			// of (0.5, 0.5, 0.5, 1) heads toward (0.55, 0.55, 0.55, 1.1), alpha included.
			if (scaleTarget != initialScale)
			{
				targetColorMultiplier = colorMultiplier;
			}
			else
			{
				targetColorMultiplier = 1;
			}

			graphics.RemoveAll(item => item == null);

			foreach (var graphic in graphics)
			{
				currentColors.Add(graphic, graphic.color);
			}
		}

		var startScale = transform.localScale;

		float t = 0;

		while (t < 1)
		{
			// With transitionSpeed 10 at 60 fps, t grows by about 0.167 per frame, so the
			// transition ends in about six frames.
			t += Time.smoothDeltaTime * transitionSpeed;

			t = Mathf.Clamp(t, 0, 1);

			var scale = Vector3.Lerp(startScale, scaleTarget, t);

			transform.localScale = scale;

			if (changeColor)
			{
				graphics.RemoveAll(item => item == null);

				foreach (var graphic in graphics)
				{
					// Lerps from the snapshot to the base colour times the multiplier, so colours
					// interrupted midway resume from where they stopped.
					var color = Color.Lerp(currentColors[graphic], initialColors[graphic] * targetColorMultiplier, t);

					graphic.color = color;
				}
			}

			yield return null;
		}

		if (disableAfterScale)
		{
			// Disabling the component runs OnDisable, which also restores the pivot.
			enabled = false;
		}
		rectTransform.SetAncorPivotKeepPos(initialPivot);
	}
}
