#region Using Directives

using UnityEngine;
using UnityEngine.UI;

#endregion

public class ProfileActivityGraphBar : BarGraphBar
{
	
#region Private Variables

	[SerializeField] private Image activityIndicator;
	[SerializeField] private Button activityAnnotationActiveArea;
	[SerializeField] private Image ornamentImage;

#endregion


#region BarGraphBar implementation

	/// <summary>
	/// The data point is cast to WeekDayData; any other BarGraphData throws InvalidCastException.
	/// </summary>
	public override void CustomizeFromData(BarGraphData dataPoint)
	{
		base.CustomizeFromData(dataPoint);

		var profileData = (WeekDayData) dataPoint;

		activityIndicator.color = profileData.IsActive ? Colors.Green : Colors.Grey6;
		activityIndicator.gameObject.SetActive(StatisticsManager.PlayingStatistics.ActiveWeeks);

		TieAnnotation(activityAnnotationActiveArea, profileData.ActivityAnnotation);

		// The ornament copies barImage.color, so it runs after base customization. It shows only
		// when the daily goal was reached at least once.
		if (profileData.DailyGoalTimesReached > 0)
		{
			ornamentImage.sprite = ProfileActivityView.Instance.GetActivityIcon();;
			ornamentImage.color = barImage.color;
		}

		ornamentImage.gameObject.SetActive(profileData.DailyGoalTimesReached > 0);
	}

#endregion
}
