/*
 * Each frame, reads the seconds until the next lesson; when that value changes, writes the
 * formatted time to the Text if set, otherwise to the UILabel.
 */
using UnityEngine;

public class TimeUntilNextLessonUpdater : MonoBehaviour
{
	public UnityEngine.UI.Text timeLabel;
	public UILabel label;

	int lastSecondsUpdated;
	
	void Update ()
	{
		int seconds = AdLessonController.Instance.SecondsUntilNextLessonAvailable;
		
		if (seconds != lastSecondsUpdated)
		{
			string formatTime = AdLessonController.FormatTime( seconds );
			
			if (timeLabel != null)
			{
				timeLabel.text = formatTime;
			} else if (label != null)
			{
				label.text = formatTime;
			}
			
			this.lastSecondsUpdated = seconds;
		}
	}
}
