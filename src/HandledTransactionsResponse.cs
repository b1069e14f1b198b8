/*
 * Deserialization target for a handled_transactions string list plus a Reload flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class HandledTransactionsResponse
{
  [JsonProperty( "handled_transactions" )]
  public List< string > HandledTransactions { get; set; }
  public bool Reload { get; set; }
}
