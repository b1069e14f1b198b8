using System.Collections.Generic;

public static class ProfileActivityGoalHelper {
	#region Public Methods
	/// <summary>
	/// An empty or null source is reported as "Not Specified" so the parameter is always present.
	/// </summary>
	public static void TrackGoalAccessed(
		GbJBTBA.XebQBJe activity,
		string source) {

		TrackEvent(
			"Daily Goal Accessed",
			activity,
			new KeyValuePair<string, object>(
				"Source",
				string.IsNullOrEmpty(source) ?
					"Not Specified" : source));
	}

	public static void TrackGoalSelected(GbJBTBA.XebQBJe activity) {
		TrackEvent("Daily Goal Selected", activity);
	}

	public static void TrackGoalCompleted(GbJBTBA.XebQBJe activity) {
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
		GbJBTBA.XebQBJe activity,
		params KeyValuePair<string, object>[] extraParameters) {
		
		Dictionary<string, object> parameters =
			new Dictionary<string, object>();
		// Extra parameters go in first, so the fixed keys below overwrite any that share a name.
		foreach (var entry in extraParameters) {
			parameters[entry.Key] = entry.Value;
		}

		parameters["Type"] = JGLVWJB.RGVRWcA(activity.Type);
		parameters["Target"] = activity.Target.Value;
		parameters["Modality"] = "Active Weeks";
		Analytics.TrackEvent(eventName, parameters, true, false);
	}
	#endregion
}
