using UnityEngine;
using UnityEngine.UI;

public class NewPopupInfo : MonoBehaviour {

	public GameObject PopupButton;
	public Text popupLabel, popupButtonLabel; 

	public void SetLabel(string text){
		popupLabel.text = text;
	}

	/// <summary>
	/// Tints the banner and the button text the same colour.
	/// </summary>
	public void SetColor(Color popupColor){
		GetComponent<Image> ().color = popupColor;
		popupButtonLabel.color = popupColor;
	}

	public void SetButton(string buttonName){
		// A null name hides the button; an empty string still shows it. Right padding is smaller
		// with the button, which fills that space itself.
		if(buttonName != null){															// When button is added 
			PopupButton.SetActive(true);												// Set Button to true
			popupButtonLabel.text = buttonName;											// Insert Button name into label
			GetComponent<HorizontalLayoutGroup> ().padding.right = 20;					// Set the padding with button
		} else {																		// Otherwise
			PopupButton.SetActive(false);												// Set Button to false (hides button)
			GetComponent<HorizontalLayoutGroup> ().padding.right = 50;					// Set the padding with no button
		}
	}
}
