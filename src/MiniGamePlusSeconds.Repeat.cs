/*
 * Shows "+N" and plays an animation whenever OnMGTimer_Plus fires; for example, 5 seconds displays
 * "+5".
 */
using UnityEngine;

public class MiniGamePlusSeconds : MonoBehaviour {
	
	public Animation plusAnimation;
	public UILabel label;
	
	private void Awake()
	{
		MiniGameTimer.OnMGTimer_Plus += AnimateSeconds;
	}

	private void OnDestroy()
	{
		MiniGameTimer.OnMGTimer_Plus -= AnimateSeconds;
	}

	private void AnimateSeconds(int seconds)
	{
		label.text = "+" + seconds;
		plusAnimation.Play();
	}
}
