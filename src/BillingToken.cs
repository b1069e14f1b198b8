/*
 * Newtonsoft JSON shape: "handled_transactions" maps to a string list, and Reload keeps its
 * property name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class BillingToken 
{
    [JsonProperty("handled_transactions")]
    public List<string> HandledTransactions { get; set; }
    public bool Reload { get; set; }
}
