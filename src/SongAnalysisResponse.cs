/*
 * Newtonsoft.Json model for a song analysis record: identifiers and time strings, plus a
 * collection of URL lists for each kind of analysis file. Each entry pairs a file URL with its
 * extractor version. JsonProperty maps the snake_case keys, and times are kept as raw strings
 * rather than parsed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class SongAnalysisResponse
{
	[JsonProperty("_id")]
	public string Id { get; set; }

	[JsonProperty("type")]
	public string Type { get; set; }

	[JsonProperty ("external_id")]
	public string ExternalId { get; set; }

	[JsonProperty("resource_update_time")]
	public string ResourceUpdateTime { get; set; }

	[JsonProperty("extraction_time")]
	public string ExtractionTime { get; set; }

	[JsonProperty ("data_urls")]
	public DataUrlCollection DataURLs { get; set; }

	public class Analysis
	{
		public Analysis ()
		{
		}

		[JsonProperty("url")]
		public string Url { get; set; }

		[JsonProperty("extractor_version")]
		public string ExtractorVersion { get; set; }

	}

	/// <summary>
	/// These are public fields rather than properties, and Json.NET binds them through JsonProperty
	/// in the same way; a list missing from the JSON stays null rather than empty.
	/// </summary>
	public class DataUrlCollection
	{
		[JsonProperty("xtalk_mono_files")]
		public List<Analysis> CrossTalkMonoFiles;

		[JsonProperty("xtalk_stereo_files")]
		public List<Analysis> CrossTalkStereoFiles;

		[JsonProperty ("onsets_files")]
		public List<Analysis> OnsetsFiles;

		[JsonProperty ("chroma_files")]
		public List<Analysis> ChromaFiles;

		[JsonProperty ("peak_files")]
		public List<Analysis> PeakFiles;

		[JsonProperty ("chords_files")]
		public List<Analysis> ChordEstimateFiles;

	}
}
