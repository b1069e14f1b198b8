/*
 * Sizes this RectTransform to the side margin left beside a 938-unit centre column, and recomputes
 * on enable and on every dimension change.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class MenuButtonPositioner : MonoBehaviour
{
	private const int CenterContentWidth = 938;

	private RectTransform rectTransform;
	private Canvas canvas;

	private void Awake()
	{
		rectTransform = (RectTransform)transform;
	}

	private void OnEnable()
	{
		UpdateWidth();
	}

	private void OnRectTransformDimensionsChange()
	{
		UpdateWidth();
	}

	private void UpdateWidth()
	{
		if (!isActiveAndEnabled)
		{
			return;
		}

		if(canvas == null)
		{
			canvas = GetComponentInParent<Canvas>();
		}

		if(canvas != null)
		{
			// Converts screen pixels to canvas units, subtracts the column and halves the rest: a
			// 1920 px screen at scale 1 gives (1920 - 938) / 2 = 491.
			rectTransform.sizeDelta = new Vector2((Screen.width / canvas.scaleFactor - CenterContentWidth) / 2, 0);
		}
	}
}
