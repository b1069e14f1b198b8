/*
 * Sets a radial fill from the current lesson's scheduler on enable or on request.
 */
using UnityEngine;

public class LessonTimeCircleFiller : MonoBehaviour {

	public UnityEngine.UI.Image fillSprite;

	void OnEnable () 
	{
		UpdateFill ();
	}

	public void UpdateFill ()
	{
		if (AdLessonController.Instance.adsManager.GetCurrentLesson () == null) {
			return;
		}

		AdsScheduler scheduler = AdLessonController.Instance.adsManager.GetCurrentLesson ().Scheduler;

		if (scheduler != null) {
			// 150 over 600 gives 0.25, so the fill is 0.75. With no scheduler the fill is full.
			float time = scheduler.CalculateAdTime () / scheduler.LessonDurationSeconds;
			fillSprite.fillAmount = 1.0f - time;
		} else {
			fillSprite.fillAmount = 1.0f;
		}
	}
}
