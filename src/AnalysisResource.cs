/*
 * Maps a JSON description of an analysed resource through Newtonsoft attributes that bind
 * snake_case keys to members. DataUrls groups the outputs by kind of analysis. Each group is a
 * list of DataFile entries, and each entry pairs a download URL with the extractor version that
 * produced it. The Newest extension chooses among the entries of one list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class AnalysisResource
{
    [JsonProperty("_id")]
    public string Id { get; set; }
    [JsonProperty("type")]
    public string Type { get; set; }
    [JsonProperty("external_id")]
    public string ExternalId { get; set; }
    [JsonProperty("resource_update_time")]
    public string ResourceUpdateTime { get; set; }
    [JsonProperty("extraction_time")]
    public string ExtractionTime { get; set; }
    [JsonProperty("data_urls")]
    public DataUrls DataURLs { get; set; }

    /// <summary>
    /// These are public fields, not properties, and JsonProperty still binds them; a key absent
    /// from the JSON leaves its list null.
    /// </summary>
    public class DataUrls
    {
        [JsonProperty("xtalk_mono_files")]
        public List<DataFile> CrossTalkMonoFiles;
        [JsonProperty("xtalk_stereo_files")]
        public List<DataFile> CrossTalkStereoFiles;
        [JsonProperty("onsets_files")]
        public List<DataFile> OnsetsFiles;
        [JsonProperty("chroma_files")]
        public List<DataFile> ChromaFiles;
        [JsonProperty("peak_files")]
        public List<DataFile> PeakFiles;
        [JsonProperty("chords_files")]
        public List<DataFile> ChordEstimateFiles;
        [JsonProperty("melody_files")]
        public List<DataFile> MelodyFiles;
        [JsonProperty("bass_files")]
        public List<DataFile> BassFiles;
    }

    public class DataFile
    {
        [JsonProperty("url")]
        public string Url { get; set; }
        /// <summary>
        /// Kept as text, but Newest parses it with the invariant culture, so it must read as a
        /// plain decimal number.
        /// </summary>
        [JsonProperty("extractor_version")]
        public string ExtractorVersion { get; set; }
    }
}
