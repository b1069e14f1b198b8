/*
 * Drives a round UI toggle. Setting Toggled clears sibling radio buttons, computes target colours
 * and offsets, and then either animates to them in a coroutine or applies them at once when the
 * object is inactive. The untoggled look is whatever the graphics show when Initialize first runs,
 * and the inTransition flag lets only one animation run at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ButtonAnimator))]
public abstract class RoundToggle<T> : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public T value;
	public Graphic circle;
	public Color toggledColor;
	public Graphic textLabel;
	public Color toggledTextColor;
	public Graphic outerShadow;
	public Graphic innerShadow;
	public bool radioButton;
	public bool normalButton;
	public bool ResetOnDisable;

	private RoundToggle<T>[] radioButtons;

	public bool Toggled
	{
		get {
			return toggled;
		}
		set {
			toggled = value;
			// The setter can run before Awake, so the baseline look and the sibling list are
			// captured on first use.
			if (!initialized)
				Initialize();
			if (toggled && radioButton)
			{
				// The sibling list includes this toggle itself, hence the check. Switching a
				// sibling off never re-enters this loop, because the loop only runs for true.
				for (int i = 0; i < radioButtons.Length; i++)
				{
					if (radioButtons[i] != this)
					{
						radioButtons[i].Toggled = false;
					}
				}
			}
			Refresh();
		}
	}

	private bool toggled;
	public float borderThickness = 4f;
	public float transitionSpeed = 10f;

	private Color initialCircleColor;
	private Color initialTextColor;
	private Color targetCircleColor;
	private Color targetTextColor;

	private Vector2 initialOffsetMin;
	private Vector2 initialOffsetMax;
	private Vector2 initialCircleOffsetMax;
	private Vector2 targetOffsetMin;
	private Vector2 targetOffsetMax;
	private Vector2 targetCircleOffsetMax;

	private bool initialized = false;
	private bool inTransition = false;

	private ButtonAnimator scaler;
	private Animator animator;

	void Awake()
	{
		if (!initialized)
			Initialize();
	}

	void OnDisable()
	{
		// Deactivating the object stops a running RefreshRoutine before it clears the flag, which
		// would otherwise block presses and animations for good.
		inTransition = false;
		if (ResetOnDisable)
			Toggled = false;
	}

	void Initialize()
	{
		initialCircleColor = circle.color;

		initialTextColor = textLabel.color;

		initialOffsetMin = innerShadow.rectTransform.offsetMin;
		initialOffsetMax = innerShadow.rectTransform.offsetMax;

		initialCircleOffsetMax = circle.rectTransform.offsetMax;

		targetOffsetMax = initialOffsetMax;
		targetOffsetMin = initialOffsetMin;
		targetCircleOffsetMax = initialCircleOffsetMax;

		innerShadow.enabled = false;
		outerShadow.enabled = true;

		scaler = GetComponent<ButtonAnimator>();

		animator = GetComponent<Animator>();
		if (animator != null)
			animator.enabled = false;

		// Siblings are every RoundToggle of the same type under the parent, inactive ones
		// included, so this needs a parent transform.
		radioButtons = transform.parent.GetComponentsInChildren<RoundToggle<T>>( includeInactive: true );

		initialized = true;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (inTransition)
			return;

		// An active radio button can only be turned off by another button in its group.
		if (Toggled && radioButton)
			return;

		Toggled = !Toggled;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (normalButton && Toggled)
			Toggled = false;
	}

	void Refresh()
	{
		if (Toggled)
		{
			targetCircleColor = toggledColor;
			targetTextColor = toggledTextColor;

			if (borderThickness > 0)
			{
				// The inner shadow grows by borderThickness on every side. For example, offsets
				// (0,0) and (0,0) with a thickness of 4 become (4,4) and (-4,-4).
				targetOffsetMax = new Vector2(initialOffsetMax.x + borderThickness, initialOffsetMax.y + borderThickness);
				targetOffsetMin = new Vector2(initialOffsetMin.x - borderThickness, initialOffsetMin.y - borderThickness );
				innerShadow.enabled = true;
			}

			// While the outer shadow is hidden, the circle's top offset grows by that shadow's top
			// offset.
			targetCircleOffsetMax = new Vector2(initialCircleOffsetMax.x, initialCircleOffsetMax.y + outerShadow.rectTransform.offsetMax.y);
			outerShadow.enabled = false;

			if (gameObject.activeInHierarchy && scaler != null)
				scaler.ScaleToOneAndDisable();
			else if (scaler != null)
				scaler.enabled = false;
		}
		else
		{
			targetCircleColor = initialCircleColor;
			targetTextColor = initialTextColor;
			targetOffsetMax = initialOffsetMax;
			targetOffsetMin = initialOffsetMin;
			targetCircleOffsetMax = initialCircleOffsetMax;
			innerShadow.enabled = false;
			outerShadow.enabled = true;
			if (scaler != null)
				scaler.enabled = true;
		}

		// Coroutines cannot start on an inactive object, so the targets are applied at once in
		// that case.
		if (gameObject.activeInHierarchy)
			StartCoroutine(RefreshRoutine());
		else
			RefreshImmediately();
	}

	IEnumerator RefreshRoutine()
	{
		// Targets are read every frame, so a change made mid-animation redirects the running
		// routine. Later routines wait here and then replay from the current look.
		while (inTransition)
			yield return null;

		inTransition = true;

		Color currentCircleColor = circle.color;
		Color currentTextColor = textLabel.color;
		Vector2 currentOffsetMax = innerShadow.rectTransform.offsetMax;
		Vector2 currentOffsetMin = innerShadow.rectTransform.offsetMin;
		Vector2 currentCircleOffsetMax = circle.rectTransform.offsetMax;

		var transitionStatus = 0f;

		while (transitionStatus < 1.0f)
		{
			// At a transitionSpeed of 10 and about 60 frames per second, the status rises by
			// roughly 0.17 a frame, so the animation ends in about six frames. The clamp lands the
			// last step exactly on the targets.
			transitionStatus += Time.smoothDeltaTime * transitionSpeed;
			transitionStatus = Mathf.Clamp(transitionStatus, 0, 1);

			Vector2 offsetMax = Vector2.Lerp(currentOffsetMax, targetOffsetMax, transitionStatus);
			Vector2 offsetMin = Vector2.Lerp(currentOffsetMin, targetOffsetMin, transitionStatus);
			Vector2 circleOffsetMax = Vector2.Lerp(currentCircleOffsetMax, targetCircleOffsetMax, transitionStatus);

			innerShadow.rectTransform.offsetMax = offsetMax;
			innerShadow.rectTransform.offsetMin = offsetMin;
			circle.rectTransform.offsetMax = circleOffsetMax;
			circle.color = Color.Lerp(currentCircleColor, targetCircleColor, transitionStatus);
			textLabel.color = Color.Lerp(currentTextColor, targetTextColor, transitionStatus);

			yield return null;
		}

		inTransition = false;
	}

	void RefreshImmediately()
	{
		innerShadow.rectTransform.offsetMax = targetOffsetMax;
		innerShadow.rectTransform.offsetMin = targetOffsetMin;
		circle.rectTransform.offsetMax = targetCircleOffsetMax;
		circle.color = targetCircleColor;
		textLabel.color = targetTextColor;
	}

	public void Reset()
	{
		textLabel.enabled = true;
		circle.transform.localScale = Vector3.one;

		if (!Toggled && scaler != null)
			scaler.enabled = true;
	}
}
