/*
 * Fades a single text popup in and out and places it beside a highlighted UI object, with a
 * pointer aimed back at that object. Show activates the object, sets the text and fades in from
 * alpha zero. Hide either drops alpha at once or fades out, and in both cases the object stays
 * active. Close fades out and then destroys the object. RePosition stores the offset that
 * SetPopupPointerDirection reads, so the pointer is always placed after the popup has moved.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;

public class GuidePopup : MonoBehaviour
{
	/// <summary>
	/// Fade rate given to the fade helpers; RePosition also divides the horizontal offset by it.
	/// </summary>
	private const float FadeSpeed = 8.0f;

	/// <summary>The looks a guide popup can take: a small dialog, or a large one for longer text.</summary>
	public enum GuidePopupType
	{
		SmallDialog,
		LargeText
	}

	/// <summary>The look the popup shows in; GuideStepsContent sets it before the steps.</summary>
	public GuidePopupType PopupType { get; set; }

	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private Transform pointer;
	[SerializeField] private Text text;

	/// <summary>
	/// These stay at zero unless set elsewhere, so the pointer positions below use only the
	/// constants and the stored offset.
	/// </summary>
	private float pointerXOffset;
	private float pointerYOffset;
	private Vector2 offset;
	private float pointerHorizontalRelief;

	public void Show (string text)
	{
		gameObject.SetActive(true);
		
		this.text.text = text;
		DoFadeIn();
	}

	public void Hide (bool immediately = false)
	{
		if (immediately)
		{
			canvasGroup.alpha = 0;
		}
		else
		{
			DoFadeOut();
		}
	}

	protected virtual void Awake ()
	{
		// Start invisible so nothing shows before the first Show fades the popup in.
		canvasGroup.alpha = 0f;
	}

	public void RePosition (GameObject target, RectTransform anchorObject, GuideStep.Position position)
	{
		float deltaY;
		float deltaX;

		var targetRectTransform = target.GetComponent<RectTransform>();
		var rectTransform = GetComponent<RectTransform>();

		var pointer = GEaJDTf.PointDirection.UP;

		// These are the Bottom, Right and fallback values: the popup sits below the target with
		// its pointer on its top edge. For a 200 by 100 popup they give deltaY -75 and deltaX 80.
		deltaY = -rectTransform.rect.height * 0.75f;
		deltaX = rectTransform.rect.width * 0.4f;

		switch (position)
		{
			case GuideStep.Position.Left:
				deltaX = rectTransform.rect.width * 0.8f;
				// For Left the popup sits slightly above the target's centre, and the x shift is
				// still flipped by pointerDrag below.
				deltaY = rectTransform.rect.height * 0.05f;
				pointer = GEaJDTf.PointDirection.LEFT;
				break;

			case GuideStep.Position.Top:
				deltaY = rectTransform.rect.height * 0.75f;
				deltaX = rectTransform.rect.width * 0.1f;
				pointer = GEaJDTf.PointDirection.DOWN;
				break;

			default:
				break;
		}

		offset = new Vector2(deltaX, deltaY);

		// With deltaX 80 this gives 10. The pointer is later placed at 70 from the popup's centre,
		// against the body's shift of 80, so it ends up near the target's x.
		pointerHorizontalRelief = offset.x / FadeSpeed;

		Vector2 pointerDrag = Vector2.left;

		// A target left of the anchor pushes the popup to the right; otherwise it goes left. The
		// pointer offset then uses the same sign.
		if (targetRectTransform.position.x < anchorObject.position.x)
		{
			pointerDrag = Vector2.right;
		}

		float anchoredOffsetX = offset.x * pointerDrag.x;

		// The popup moves to the target's world position first, so the anchored offsets below are
		// measured from the target.
		rectTransform.position = targetRectTransform.position;
		UIRectTransformUtility.SetAnchoredPositionX(rectTransform, rectTransform.anchoredPosition.x + anchoredOffsetX);
		UIRectTransformUtility.SetAnchoredPositionY(rectTransform, rectTransform.anchoredPosition.y + offset.y);

		SetPopupPointerDirection(pointer, pointerDrag);
	}

	private void SetPopupPointerDirection (GEaJDTf.PointDirection pointerLocation, Vector2 pointerDrag)
	{
		var rectTransform = pointer.GetComponent<RectTransform>();

		switch (pointerLocation)
		{
			case GEaJDTf.PointDirection.LEFT:
				rectTransform.anchorMax = new Vector2(0, 0.5f);
				rectTransform.anchorMin = new Vector2(0, 0.5f);
				rectTransform.anchoredPosition = new Vector2(-5 + pointerXOffset, pointerYOffset);
				pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
				break;

			case GEaJDTf.PointDirection.DOWN:
				rectTransform.anchorMax = new Vector2(0.5f, 0.0f);
				rectTransform.anchorMin = new Vector2(0.5f, 0.0f);
				// With the offset fields at zero and the 200 by 100 example, a popup pushed right
				// (drag +1) gets its pointer at x -70 on the bottom edge, rotated to face down.
				rectTransform.anchoredPosition = new Vector2(pointerXOffset - pointerDrag.x * (offset.x - pointerHorizontalRelief), -5 + pointerYOffset);
				pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
				break;

			case GEaJDTf.PointDirection.UP:
				rectTransform.anchorMax = new Vector2(0.5f, 1f);
				rectTransform.anchorMin = new Vector2(0.5f, 1f);
				rectTransform.anchoredPosition = new Vector2(pointerXOffset - pointerDrag.x * (offset.x - pointerHorizontalRelief), 5 + pointerYOffset);
				pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
				break;

			default:
				// Any other direction keeps the current anchors and only resets position and
				// rotation.
				rectTransform.anchoredPosition = new Vector2(-5 + pointerXOffset, pointerYOffset);
				pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
				break;
		}
	}

	public void Close ()
	{
		// Unity reports a destroyed component as equal to null, so a late call on a destroyed
		// popup does nothing.
		if (this == null)
			return;

		DoFadeOut (() => DestroyPopup ());
	}

	protected virtual void DoFadeIn ()
	{
		if (canvasGroup != null)
		{
			canvasGroup.alpha = 0f;
			// Alpha is reset to zero just before, so each Show fades in from fully transparent.
			CanvasGroupAnimations.FadeIn(GetComponent<CanvasGroup>(), FadeSpeed, null);
		}
	}

	protected virtual void DoFadeOut (Action onFadeComplete = null)
	{
		if (canvasGroup != null)
		{
			CanvasGroupAnimations.FadeOut(GetComponent<CanvasGroup>(), FadeSpeed, onFadeComplete);
		}
		else if (onFadeComplete != null)
		{
			onFadeComplete();
		}
	}

	private void DestroyPopup ()
	{
		if (this != null)
			Destroy (gameObject);
	}
}
