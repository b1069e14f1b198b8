/*
 * Keeps the last credits row's minimum height tied to its own width scaled by the screen's aspect
 * ratio. The height is recomputed on enable and whenever the rect resizes, in edit mode as well.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class CreditsFinalRow : MonoBehaviour
{
    private RectTransform rectTransform;
    private LayoutElement layoutElement;

    private void OnEnable()
    {
        this.rectTransform = (RectTransform)base.transform;
        this.layoutElement = base.GetComponent<LayoutElement>();
        this.UpdateHeight();
    }

    private void OnRectTransformDimensionsChange()
    {
        if (base.isActiveAndEnabled)
        {
            this.UpdateHeight();
        }
    }

    private void UpdateHeight()
    {
        if (this.layoutElement == null)
        {
            return;
        }
        // For example, a width of 1080 on a 1080x1920 screen gives 1080*1920/1080*1.1-180 = 1932.
        this.layoutElement.minHeight = this.rectTransform.rect.width * (float)Screen.height / (float)Screen.width * 1.1f - 180f;
    }
}
