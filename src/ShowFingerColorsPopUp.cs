/*
 * Each time the object is enabled, it hides its collider and sprite for the Ukulele and shows them
 * for other instruments; a click opens the finger-colors popup.
 */
using UnityEngine;

public class ShowFingerColorsPopUp : MonoBehaviour {
	
	void OnEnable () 
	{
		bool show = ProfileManager.CurrentInstrument != Instrument.Ukulele;	
		DoShowFingerPopup(show);		
	}

	void DoShowFingerPopup(bool show)
	{
		BoxCollider  boxcolider = gameObject.GetComponent (typeof(BoxCollider)) as BoxCollider ;
		UISprite UIsprite = gameObject.GetComponent (typeof(UISprite)) as UISprite ;
		boxcolider.enabled = show;
		UIsprite.enabled = show;
	}
	void OnClick()
	{
		SimpleMenuPage<FingerColorsPopup>.Show();
	}
}
