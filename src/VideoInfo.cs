/*
 * Maps a video record's snake_case JSON fields to properties through Newtonsoft.Json attributes.
 */
using System;
using Newtonsoft.Json;

public class VideoInfo : ApiModel
{
	public VideoInfo()
	{
	}

	[JsonProperty("video_id")]
	public string VideoId
	{
		get;
		set;
	}

	[JsonProperty("channel_title")]
	public string ChannelTitle
	{
		get;
		set;
	}

	[JsonProperty("published_at")]
	public DateTime? PublishedAt
	{
		get;
		set;
	}

	/// <summary>
	/// Nullable, so a null or absent view_count stays null instead of reading as zero.
	/// </summary>
	[JsonProperty("view_count")]
	public int? ViewCount
	{
		get;
		set;
	}
}
