/*
 * Shows a native edit box only while its menu page is the topmost one. Start finds the box, falls
 * back to the nearest parent MenuPage when none is assigned, and subscribes to menu open and close
 * events. The box's visibility changes only when one of those events fires.
 */
using UnityEngine;

[RequireComponent(typeof(NativeEditBox))]
public class NativeEditHider : MonoBehaviour
{	
	public MenuPage MenuPageToShowOn;
	NativeEditBox nativeEditBox;
	
	// Use this for initialization
	void Start ()
	{
	    nativeEditBox = GetComponent<NativeEditBox>();

        if (MenuPageToShowOn == null)
        {
            //assumes that this MenuPageToShowOn is a parent of this control
            MenuPageToShowOn = GetComponentInParent<MenuPage>();
        }

	    MenuManager.Instance.MenuOpened += UpdateVisibility;
	    MenuManager.Instance.MenuClosed += UpdateVisibility;
	}

    void OnDestroy()
    {
        // MenuManager may already be gone during teardown.
        if (MenuManager.Instance != null)
        {
            MenuManager.Instance.MenuOpened -= UpdateVisibility;
            MenuManager.Instance.MenuClosed -= UpdateVisibility;
        }
    }

    void UpdateVisibility(MenuPage _)
    {
        nativeEditBox.SetVisible(MenuManager.Instance.TopmostPageTypeMatches(MenuPageToShowOn));
    }
}
