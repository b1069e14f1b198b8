/*
 * Sends goal analytics events. Each public method names the event and may add one extra field,
 * then TrackEvent adds the goal's type, its unscaled target and a fixed modality before sending.
 */
using System.Collections.Generic;

public static class ProfileActivityGoalHelper {
	#region Public Methods
	public static void TrackGoalAccessed(
		ActivityData.WeeklyGoal activity,
		string source) {

		TrackEvent(
			"Daily Goal Accessed",
			activity,
			new KeyValuePair<string, object>(
				"Source",
				string.IsNullOrEmpty(source) ?
					"Not Specified" : source));
	}

	public static void TrackGoalSelected(ActivityData.WeeklyGoal activity) {
		TrackEvent("Daily Goal Selected", activity);
	}

	public static void TrackGoalCompleted(ActivityData.WeeklyGoal activity) {
		TrackEvent(
			"Daily Goal Completed", 
			activity,
			new KeyValuePair<string, object>(
				"Times",
				activity.TimesReached));
	}
	#endregion
	#region Utilities
	private static void TrackEvent(
		string eventName,
		ActivityData.WeeklyGoal activity,
		params KeyValuePair<string, object>[] extraParameters) {
		
		Dictionary<string, object> parameters =
			new Dictionary<string, object>();
		// The extras are written first, so the fixed keys below overwrite any extra with the same
		// name.
		foreach (var entry in extraParameters) {
			parameters[entry.Key] = entry.Value;
		}

		parameters["Type"] = ActivityDataExtensions.ToApiString(activity.Type);
		parameters["Target"] = activity.Target.Value;
		parameters["Modality"] = "Active Weeks";
		Analytics.TrackEvent(eventName, parameters, true, false);
	}
	#endregion
}
