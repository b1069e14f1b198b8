using System.Collections;

/// <summary>
/// Notes where the user's current action came from (for example the free trial offer), with an
/// optional value, and records it with the analytics.
/// </summary>
public static class ActionTracker
{
	public enum Source
	{
		FreeTrial
	}

	public static void AddActionParam(Source source, object value)
	{
		Analytics.TrackEvent("ActionParam", new Hashtable { { "source", source.ToString() }, { "value", value } });
	}
}
