/*
 * Holds profile update fields read from JSON, with "image_updated" mapped to ImageUpdated; its
 * analytics data is always empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class ProfileUpdateEvent : NotificationData
{
	public ProfileUpdateEvent()
	{
	}

	[JsonProperty("image_updated")]
	public bool ImageUpdated { get; set; }

	public string Username { get; set; }

	public string Email { get; set; }

	public override Dictionary<string, object> GetAnalyticsData()
	{
		return new Dictionary<string, object>();
	}
}
