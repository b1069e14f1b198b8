/*
 * Tooltip-style popup that fades in with a message and is placed next to a highlighted UI object.
 * Its arrow is anchored to one edge and points back at the target. Close fades it out, then
 * destroys it. GuideItem pairs a message with the object it highlights.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GuideItems;

public class GuideItem
{
	public string Message;
	public GameObject HighlightedObject;

	public GuideItem (string message, GameObject highlight)
	{
		Message = message;
		HighlightedObject = highlight;
	}
}

public class GuidePopup : MonoBehaviour
{
	private const float FadeSpeed = 8f;

	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private Transform pointer;
	[SerializeField] protected Transform content;
	[SerializeField] protected GameObject background;
	[SerializeField] private Text text;

	protected float pointerXOffset;
	protected float pointerYOffset;


	private Vector2 offset;
	/// <summary>
	/// One eighth of the horizontal offset. It pulls the arrow back from the popup's edge toward
	/// its centre.
	/// </summary>
	private float pointerHorizontalRelief;

	public void Show (string message)
	{
		gameObject.SetActive(true);
		text.text = message;
		DoFadeIn();
	}
	public void Hide (bool immediate = false)
	{
		// The immediate path only zeroes alpha. The object stays active and is not destroyed.
		if (immediate) {			
			canvasGroup.alpha = 0f;
		} else {				
			DoFadeOut(null);
		}
	}
	
	protected virtual void Awake ()
	{
		// Starts invisible until Show fades it in.
		canvasGroup.alpha = 0f;

	}

    public void RePosition(GameObject highlightedPart, RectTransform arrow)
    {
        RectTransform rt = highlightedPart.GetComponent<RectTransform>();
        RectTransform canvasBox = GetComponent<RectTransform>();

        // For a 400 by 200 popup, the offset is (160, -150) and the relief is 20.
        offset = new Vector2((canvasBox.rect.width * 0.4f), -(canvasBox.rect.height * (0.75f)));
        pointerHorizontalRelief = (offset.x / 8);

        Vector2 direction = Vector2.left;
        // The popup moves right when the target is left of the arrow, and left otherwise.
        if (rt.position.x < arrow.position.x)
        {
            direction = Vector2.right;
        }
        float xOffset = offset.x * direction.x;
        // The popup is first placed at the target's world position, then shifted in anchored space
        // by the horizontal offset and moved down by the vertical offset.
        canvasBox.position = rt.position;
        canvasBox.SetAnchorPosX(canvasBox.anchoredPosition.x + xOffset);
        canvasBox.SetAnchorPosY(canvasBox.anchoredPosition.y + offset.y);

        // With a rightward shift of 160 and a relief of 20, the arrow sits at x = pointerXOffset -
        // 140 on the top edge, leaning back toward the target.
        SetPopupPointerDirection(PointDirection.UP, direction);
    }

	public void SetPopupPointerDirection (PointDirection direction, Vector2 horizontalDirection)
	{
		RectTransform pointerRt = pointer.GetComponent<RectTransform> ();

		// Each direction anchors the arrow to the middle of one edge, pushes it 5 units outward
		// and rotates the sprite to match. The default case keeps the current anchors.
		switch (direction) {
		case PointDirection.LEFT:
			pointerRt.anchorMax = new Vector2 (0, 0.5f);
			pointerRt.anchorMin = new Vector2(0, 0.5f);
			pointerRt.anchoredPosition = new Vector2 (-5 + pointerXOffset, pointerYOffset);
			pointer.localRotation = Quaternion.Euler (new Vector3 (0, 0, 0));
			break;
		case PointDirection.DOWN:
			pointerRt.anchorMax = new Vector2 (0.5f, 0);
			pointerRt.anchorMin = new Vector2 (0.5f, 0);
            pointerRt.anchoredPosition = new Vector2(pointerXOffset - (horizontalDirection.x * (offset.x - pointerHorizontalRelief)), -5 + pointerYOffset);
			pointer.localRotation = Quaternion.Euler (new Vector3 (0, 0, 90));
			break;
		case PointDirection.UP:
            pointerRt.anchorMax = new Vector2(0.5f, 1);
            pointerRt.anchorMin = new Vector2(0.5f, 1);
            pointerRt.anchoredPosition = new Vector2(pointerXOffset - (horizontalDirection.x * (offset.x - pointerHorizontalRelief)), 5 + pointerYOffset);
			pointer.localRotation = Quaternion.Euler (new Vector3 (0, 0, -90));
			break;
		default:
			pointerRt.anchoredPosition = new Vector2 (-5 + pointerXOffset, pointerYOffset);
			pointer.localRotation = Quaternion.Euler (new Vector3 (0, 0, 0));
			break;
		}
	}

	public void Close ()
	{
				
		// Unity's overloaded null check also treats a destroyed object as null, so a second Close
		// after destruction returns early.
		if (gameObject == null)
			return;

		DoFadeOut (() => {
			DestroyPopup();

		});
	}

	protected virtual void DoFadeIn ()
	{		
		if (canvasGroup != null) {
			canvasGroup.alpha = 0f;
			GetComponent<CanvasGroup>().DoFadeIn(FadeSpeed);
		}
	}

	protected virtual void DoFadeOut (Action callback = null)
	{
		if (canvasGroup != null) {			
			// Without a CanvasGroup there is no fade, so the callback runs immediately and Close
			// still destroys the popup.
			GetComponent<CanvasGroup>().DoFadeOut(FadeSpeed, callback);
		} else if (callback != null) {			
			callback();
		}

		
	}

	void HandleClick ()
	{
		Close();
	}

	void DestroyPopup ()
	{		
		if (gameObject != null)
			Destroy (gameObject);
	}


}
