/*
 * Deserialization target mapping the JSON key free_trial, plus a Reload flag.
 */
using Newtonsoft.Json;

public class FreeTrialResponse
{
  [JsonProperty( "free_trial" )]
  public bool FreeTrial { get; set; }
  public bool Reload { get; set; }
}
