/*
 * Shows or hides its object by playing the show or hide clip on its Animation; a call made while
 * the object is already in that state returns at once.
 */
using UnityEngine;

public class BendPitchPlot : MonoBehaviour {

	public AnimationClip hideAnimation;
	public AnimationClip showAnimation;


	public void ShowWithAnimation() {
		if ( gameObject.activeInHierarchy ) {
			return;
		}
		gameObject.SetActive(true);
		GetComponent<Animation>().clip  = showAnimation;
		GetComponent<Animation>().Play();
	}

	public void HideWithAnimation() {
		if ( !gameObject.activeInHierarchy ) {
			return;
		}
		GetComponent<Animation>().clip  = hideAnimation;
		GetComponent<Animation>().Play();
	}

	public void SetUnactive() {
		gameObject.SetActive(false);
	}
}
