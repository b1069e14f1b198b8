/*
 * A ScrollRect that scrolls only when its content overflows the viewport. Overflowing content is
 * set to normalized position zero; otherwise its anchored position is reset to zero.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class DynamicScrollRect : ScrollRect
{
	private bool shouldCenterWhenDisabled;

	private bool isInitialized = false;
	private RectMask2D viewportMask;

	public void Initialize(bool shouldCenterWhenDisabled = true)
	{
		this.shouldCenterWhenDisabled = shouldCenterWhenDisabled;
		// The rect starts disabled; Arrange decides later whether scrolling is needed.
		enabled = false;

		if (viewportMask == null) viewportMask = viewport.GetComponent<RectMask2D>();

		isInitialized = true;
	}

	public RectTransform Content { get { return content; }}

	public void Arrange()
	{
		if (!isInitialized)
		{
			Initialize();
		}

		// We need to delay the calculation of sizes, since NaturalListView is not settled yet at this point
		Observable.TimerFrame(0, FrameCountType.EndOfFrame).Subscribe(_ =>
		{
			// Scrolling is enabled if any enabled axis overflows, for example vertical content 800
			// tall in a 600 viewport.
			enabled = (horizontal && content.rect.width > viewport.rect.width) || (vertical && Content.rect.height > viewport.rect.height);
			if (enabled)
			{
				AlignContent();
			}
			else
			{
				CenterContent();
			}
			
			// The mask is turned off when the content fits, so nothing is clipped.
			if (viewportMask != null) viewportMask.enabled = enabled;
		}).AddTo(this);

	}

	private void AlignContent()
	{
		if (horizontal)
		{
			horizontalNormalizedPosition = 0;
		}
		if (vertical)
		{
			verticalNormalizedPosition = 0;
		}
	}

	private void CenterContent()
	{
		// Centering is skipped while scrolling is on, or when it was turned off at initialization.
		if (enabled || !shouldCenterWhenDisabled) return;

		RectTransform trans = (RectTransform)content.transform;
		Vector2 position = trans.anchoredPosition;
		if (horizontal && Mathf.RoundToInt(position.x) != 0)
		{
			position.x = 0;
			trans.anchoredPosition = position;
		}
		if (vertical && Mathf.RoundToInt(position.y) != 0)
		{
			position.y = 0;
			trans.anchoredPosition = position;
		}
	}
}
