/*
 * Holds an item's average rating and rating count, which are filled either by Newtonsoft into the
 * private fields or from a parsed dictionary. Both paths expose the values as reactive properties
 * built through Initialize.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UniRx;

public class RatingMeta
{
    [JsonProperty("avgRating")]
    private float averageRating = 0;
    [JsonProperty("ratingsCount")]
    private int ratingsCount = 0;

    public FloatReactiveProperty AverageRating { get; private set; }
    public IntReactiveProperty RatingsCount { get; private set; }

    public RatingMeta()
    {
        Initialize();
    }

    public RatingMeta(Dictionary<string, object> dict)
    {
        // A missing "meta" entry or missing keys leave the defaults, so {"meta": {"avgRating":
        // 4.5}} gives 4.5 and a count of 0.
        if (dict.ContainsKey("meta"))
        {
            var meta = ConversionHelper.Get<Dictionary<string, object>>(dict, "meta", false, null);

            if (meta.ContainsKey("avgRating"))
            {
                averageRating = ConversionHelper.Get<float>(meta, "avgRating", false, 0);
            }
            if (meta.ContainsKey("ratingsCount"))
            {
                ratingsCount = ConversionHelper.Get<int>(meta, "ratingsCount", false, 0);
            }
        }

        Initialize();
    }

    /// <summary>
    /// Runs after Newtonsoft has set the fields, so the properties are rebuilt from the
    /// deserialized values.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialization(StreamingContext context)
    {
        Initialize();
    }

    private void Initialize()
    {
        AverageRating = new FloatReactiveProperty(averageRating);
        RatingsCount = new IntReactiveProperty(ratingsCount);
    }
}
