/*
 * Holds references to both troubleshoot menus and sets menuType from whichever is assigned,
 * checking the input menu first; if neither is set, menuType keeps its value. Start sets
 * shouldUpdateCanvas to true.
 */
using UnityEngine;

public class TroubleshootCanvasUpdater<T> : MonoBehaviour {

    public TroubleshootClippingMenu troubleshootClipping;
    public TroubleshootInputMenu troubleshootInput;


    public bool shouldUpdateCanvas;
    public MenuType menuType;

	void Start () {
        shouldUpdateCanvas = true;
	}

    public void UpdateMenuType() {
        if(troubleshootInput != null){
            menuType = MenuType.InputTroubleshoot;
        }
        else if (troubleshootClipping != null){
            menuType = MenuType.Clipping;
        }
    }
}
