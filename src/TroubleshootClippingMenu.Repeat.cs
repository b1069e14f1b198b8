/*
 * The clipping troubleshoot page: all of its behaviour comes from TroubleshootMenu, closed over
 * this type.
 */
using UnityEngine;

public class TroubleshootClippingMenu : TroubleshootMenu<TroubleshootClippingMenu>{	
}
