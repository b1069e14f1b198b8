/*
 * Newtonsoft JSON shape: "free_trial" maps to a bool, and Reload keeps its property name.
 */
using Newtonsoft.Json;

public class FreeTrialToken
{
    [JsonProperty("free_trial")]
    public bool FreeTrial { get; set; }
    public bool Reload { get; set; }
}
