/*
 * Keeps a layout element's minimum height tied to its own width and the screen aspect ratio,
 * recomputed on enable and whenever the rect resizes, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent (typeof(RectTransform))]
[RequireComponent (typeof(LayoutElement))]
public class CreditsFinalRow : MonoBehaviour
{
	private RectTransform rectTransform;
	private LayoutElement layoutElement;

	private void OnEnable ()
	{
		this.rectTransform = (RectTransform)this.transform;
		this.layoutElement = this.GetComponent<LayoutElement> ();
		this.UpdateHeight ();
	}

	private void OnRectTransformDimensionsChange ()
	{
		if (this.isActiveAndEnabled) {
			this.UpdateHeight ();
		}
	}

	private void UpdateHeight ()
	{
		if (this.layoutElement == null) {
			return;
		}
		// For example, a width of 1000 on a 1080x1920 screen gives 1000*1920/1080*1.1-180 ≈
		// 1775.6.
		this.layoutElement.minHeight = this.rectTransform.rect.width * Screen.height / (float)Screen.width * 1.1f - 180;
	}
}
