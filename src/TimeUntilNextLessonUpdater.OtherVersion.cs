/*
 * Each frame reads the seconds until the next lesson, and rewrites the text only when that count
 * changes. It writes to the Text label if one is assigned, otherwise to the NGUI label.
 */
using UnityEngine.UI;

public class TimeUntilNextLessonUpdater : UnityEngine.MonoBehaviour
{
    public Text timeLabel; //Deprecated

    public UILabel label; //New NGUI version

    //Last time we updated the label
    private int lastSecondsUpdated;

    private void Update()
    {
        int seconds = ContentManager.Instance.SecondsUntilNextLessonAvailable;

        // lastSecondsUpdated starts at 0, so a count of 0 on the first frame leaves the label
        // unwritten.
        if (seconds != lastSecondsUpdated)
        {
            string strTimeToLessonAvailable = ContentManager.GetTimeString(seconds);

            if (timeLabel != null)
            {
                timeLabel.text = strTimeToLessonAvailable;
            }
            else if (label != null)
            {
                label.text = strTimeToLessonAvailable;
            }

            lastSecondsUpdated = seconds;
        }
    }
}
