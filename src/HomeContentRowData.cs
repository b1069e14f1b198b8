/*
 * JSON model of one home row, where the Identifier string sets RowIdentifier when deserialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class HomeContentRowData
{
    public List<HomeContentRowItem> Items { get; set; }
    public string Title { get; set; }
    public int Index { get; set; }
    /// <summary>
    /// JsonProperty lets Newtonsoft use the private setter.
    /// </summary>
    [JsonProperty]
    public string Identifier 
    { 
        get
        {
            return RowIdentifier.ToString();
        }
        private set
        {
            // Underscores are stripped first, so regular_row is parsed as regularrow.
            var cleanValue = value.Replace("_", string.Empty);
            RowIdentifier = EnumHelpers.ParseEnumOrDefault<HomeContentRow.RowIdentifierType>(cleanValue, true);
        } 
    }
    public HomeContentRow.RowIdentifierType RowIdentifier { get; private set; }
    [JsonProperty("algorithm_id")]
    public string AlgorithmId { get; set; }
    [JsonProperty("algorithm_params")]
    public Dictionary<string, object> AlgorithmParams { get; set; }

    public HomeContentRowData()
    {
        // If these fields are missing from the JSON, they stay as empty collections instead of
        // null.
        Items = new List<HomeContentRowItem>();
        AlgorithmParams = new Dictionary<string, object>();
    }
}
