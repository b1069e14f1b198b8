/*
 * Song metadata that adds tuning, capo, play counts and a transcription flag to the rating fields
 * inherited from RatingMeta. The dictionary constructor fills these from an optional meta
 * sub-dictionary of a song entry. ToDictionary writes most of them back under the same key names.
 */
using System.Collections.Generic;
using System.Collections;

using Newtonsoft.Json;

public class SongMetaData : RatingMeta
{
    public SongMetaData()
        : base() { }

    /// <summary>
    /// Each meta key is optional and applied only when present; without a meta key, only the base
    /// constructor runs. Tuning entries are read as int and cast to sbyte, which wraps values
    /// outside -128..127.
    /// </summary>
    public SongMetaData(Dictionary<string, object> songDict) : base(songDict)
    {
        if (!songDict.ContainsKey("meta"))
        {
            return;
        }

        var meta = ConversionHelper.Get<System.Collections.Generic.Dictionary<string, System.Object>>(songDict, "meta", false, null);

        if (meta.ContainsKey("tuning"))
        {
            var tuningJson = ConversionHelper.Get<List<object>>(meta, "tuning", false, null);

            this.Tuning = new sbyte[tuningJson.Count];
            for (int i = 0; i < tuningJson.Count; ++i)
            {
                this.Tuning[i] = (sbyte)ConversionHelper.Get<int>((tuningJson)[i], false, 0);
            }
        }

        if (meta.ContainsKey("capo"))
        {
            var capoHeight = ConversionHelper.Get<int>(meta, "capo", false, 0);
            this.capoHeight = capoHeight;
        }

        if (meta.ContainsKey("playCount"))
        {
            var playCount = ConversionHelper.Get<int>(meta, "playCount", false, 0);
            this.playCount = playCount;
        }

        if (meta.ContainsKey("simplePlayCount"))
        {
            var simplePlayCount = ConversionHelper.Get<int>(meta, "simplePlayCount", false, 0);
            this.simplePlayCount = simplePlayCount;
        }

        if (meta.ContainsKey("isTranscribed"))
        {
            var isTranscribed = ConversionHelper.Get<bool>(meta, "isTranscribed", true, false);
            this.isTranscribed = isTranscribed;
        }
    }

    public sbyte[] Tuning { get; set; }

    public int Capo { get{return this.capoHeight;} set{this.capoHeight=value;} }

    [JsonConverter(typeof(FloatToIntJsonConverter))]
    public int PlayCount { get { return this.playCount; } set { this.playCount = value; } }

    public int SimplePlayCount { get { return this.simplePlayCount; } set { this.simplePlayCount = value; } }

    public bool IsTranscribed { get{return this.isTranscribed;} set{this.isTranscribed=value;} }

    private int capoHeight;
    private int playCount;
    private int simplePlayCount;
    private bool isTranscribed;

    /// <summary>
    /// Only set values are written: a null tuning, zero capo, zero play count and zero ratings are
    /// left out, while isTranscribed is always written. A missing capo reads back through the
    /// constructor as the default 0, matching what was omitted.
    /// </summary>
    public IDictionary ToDictionary()
    {
        Dictionary<string, object> meta = new Dictionary<string, object>();

        if (this.Tuning != null)
        {
            meta.Add("tuning", this.Tuning);
        }

        if (this.Capo > 0)
        {
            meta.Add("capo", this.Capo);
        }

        if (this.PlayCount > 0)
        {
            meta.Add("playCount", this.PlayCount);
        }

        if (this.AverageRating.Value > 0f)
        {
            meta.Add("avgRating", this.AverageRating);
        }

        if (this.RatingsCount.Value > 0)
        {
            meta.Add("ratingsCount", this.RatingsCount);
        }

        meta.Add("isTranscribed", this.IsTranscribed);

        return meta;
    }

}
