/*
 * Lets a pause marker be dragged horizontally within limits read from a BidirectionalSlider, and
 * cloned into extra markers that are registered with the slider through AddPauseToList.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PauseEditorHandler : MonoBehaviour
{
    [SerializeField]
    private BidirectionalSlider slider;
    [SerializeField]
    private RectTransform rectTransform;

    [SerializeField]
    private GameObject addPauseButton;   

    public RectTransform RectTransform
    {
        get
        {
            return this.rectTransform;
        }
    }

    public void ResetPosition()
    {
        Vector3 newPosition = rectTransform.position;
        // Places the marker at the rightmost x that OnDragPause allows.
        newPosition.x = this.slider.RightLimit + this.slider.HandlerWidth;
        this.rectTransform.position = newPosition;
    }

    public void OnDragPause(BaseEventData e)
    {
        PointerEventData pointerEventData = e as PointerEventData;
        if (pointerEventData != null)
        {
            Vector3 newPosition = rectTransform.position;
            // Only x follows the pointer, clamped between the slider's left reference and right
            // limit, both shifted by the handle width.
            newPosition.x = Mathf.Clamp(pointerEventData.position.x, this.slider.ReferenceLeftLimit + this.slider.HandlerWidth, this.slider.RightLimit + this.slider.HandlerWidth);
            this.rectTransform.position = newPosition;
        }
    }

    public void DuplicatePauseHandler()
    {
        // For example, a marker at x 300 puts its clone at 250, with no clamping.
        float positionOffset = this.rectTransform.position.x - 50;
        this.DuplicatePauseHandlerAt(positionOffset);
    }

    public void DuplicatePauseHandlerAt(float referenceWidth)
    {
        Vector3 newPosition = rectTransform.position;
        newPosition.x = referenceWidth;
        GameObject clonedObject = GameObject.Instantiate(this.rectTransform.gameObject, newPosition, Quaternion.identity, this.rectTransform.parent);
        PauseEditorHandler clonedHandler = clonedObject.GetComponent<PauseEditorHandler>();
        // Because the copy hides its button, clones cannot start further duplicates.
        clonedHandler.HideAddButton();
        this.slider.AddPauseToList(clonedHandler.RectTransform);
    }

    public void HideAddButton()
    {
        this.addPauseButton.SetActive(false);
    }
}
