/*
 * Holds references to both troubleshoot menus and sets menuType by which one is assigned; Start
 * also raises shouldUpdateCanvas.
 */
using UnityEngine;

public abstract class TroubleshootCanvasUpdater<T> : MonoBehaviour
{
    public TroubleshootClippingMenu troubleshootClipping;
    public TroubleshootInputMenu troubleshootInput;
    public bool shouldUpdateCanvas;
    public InputTroubleshootMenuType menuType;

    private void Start()
    {
        shouldUpdateCanvas = true;
    }

    /// <summary>
    /// Input wins when both are set; with neither set, menuType keeps its old value.
    /// </summary>
    public void UpdateMenuType()
    {
        if (troubleshootInput != null)
        {
            menuType = InputTroubleshootMenuType.InputTroubleshoot;
        }
        else if (troubleshootClipping != null)
        {
            menuType = InputTroubleshootMenuType.Clipping;
        }
    }
}
