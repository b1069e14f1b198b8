/*
 * Sets a radial image's fill to the share of the current lesson's duration still remaining,
 * whenever the object is enabled or UpdateFill is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class LessonTimeCircleFiller : MonoBehaviour
{
    public Image fillSprite;

    private void OnEnable()
    {
        UpdateFill();
    }

    public void UpdateFill()
    {
        if (ContentManager.Instance.adsManager.GetCurrentLesson() == null)
            return;

        AvailabilityTimer timer = ContentManager.Instance.adsManager.GetCurrentLesson().Scheduler;

        if (timer != null)
        {
            // For example, 30 of 120 seconds passed gives a ratio of 0.25 and a fill of 0.75; the
            // float cast avoids integer division.
            float ratio = (float)timer.GetSecondsPassed() / timer.LessonDurationSeconds;
            fillSprite.fillAmount = 1f - ratio;
        }
        else
        {
            fillSprite.fillAmount = 1f;
        }
    }
}
