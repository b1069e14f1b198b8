using UnityEngine;

/// <summary>Creating the editor's positioned popups.</summary>
public static class GameObjectExtension
{
    /// <summary>
    /// Creates the popup under popupParent, places it at the anchor shifted by offset (in canvas
    /// space) and turns its pointer towards the given side.
    /// </summary>
    public static PositionedPopup InstantiateUIPopup(PositionedPopup prefab, Canvas canvas, Transform popupParent,
        Transform anchor, Vector2 offset, ExtensionMethods.CanvasCoordinateExtensions.Direction pointerDirection)
    {
        var popup = Object.Instantiate(prefab, popupParent, false);
        popup.transform.localScale = Vector3.one;
        popup.ReAnchor(canvas, anchor, offset);
        popup.SetPopupPointerDirection(pointerDirection);
        return popup;
    }
}
