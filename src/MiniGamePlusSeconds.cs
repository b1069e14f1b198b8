/*
 * Displays "+N" and plays its animation each time the mini-game timer reports added seconds.
 */
using UnityEngine;

public class MiniGamePlusSeconds : MonoBehaviour {

	public Animation plusAnimation;
	public UILabel label;

	void Awake () {
		MiniGameTimer.OnMGTimer_Plus += AnimateSeconds;
	}

	void OnDestroy () {
		MiniGameTimer.OnMGTimer_Plus -= AnimateSeconds;
	}

	private void AnimateSeconds (int number) {
		label.text = "+" + number;
		plusAnimation.Play ();
	}
}
