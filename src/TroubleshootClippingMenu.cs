/*
 * Clipping troubleshoot page; all behaviour and analytics come from the generic TroubleshootMenu
 * base.
 */
using UnityEngine;
using UnityEngine.UI;

public class TroubleshootClippingMenu : TroubleshootMenu<TroubleshootClippingMenu>
{

}
