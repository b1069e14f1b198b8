/*
 * Carries a payment error's severity from the JSON "severity" field and reports it under a fixed
 * analytics type label.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class PaymentErrorClickedEvent : NotificationData
{
	public PaymentErrorClickedEvent()
	{
	}

	[JsonProperty("severity")]
	public string Severity { get; set; }

	public override Dictionary<string, object> GetAnalyticsData()
	{
		return new Dictionary<string, object> { { "Type", "Payment Error Clicked" }, { "Severity", Severity } };
	}
}
