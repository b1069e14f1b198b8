/*
 * Tells whether the mouse cursor is over a UI element by raycasting its current position through
 * the active EventSystem, reusing one shared pointer event and result list across calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class GuiInputHelper
{
    private static PointerEventData pointerEventData;
    private static List<RaycastResult> raycastResults;

    static GuiInputHelper()
    {
        raycastResults = new List<RaycastResult>();
        pointerEventData = new PointerEventData(EventSystem.current);
    }

    public static bool IsPointerOverUI()
    {
        if (EventSystem.current == null)
        {
            return false;
        }

        pointerEventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        EventSystem.current.RaycastAll(pointerEventData, raycastResults);
        // A hit from any raycaster counts as being over UI.
        return raycastResults.Count > 0;
    }
}
