/*
 * Plain models for the editable videos, each with a name, stream URL and thumbnail URL. The
 * selection page fills VideoEditorData by deserializing a fetched JSON response.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class VideoCatalog
{
	public List< VideoCatalogEntry > Videos
	{
		get;
		set;
	}
}

public class VideoCatalogEntry
{
	public string Name
	{
		get;
		set;
	}

	public string Url
	{
		get;
		set;
	}

	public string ThumbnailUrl
	{
		get;
		set;
	}
}

public class VideoEditorData
{
	public List< VideoEditorVideo > Videos
	{
		get;
		set;
	}
}

public class VideoEditorVideo
{
	public string Name
	{
		get;
		set;
	}

	public string Url
	{
		get;
		set;
	}

	public string ThumbnailUrl
	{
		get;
		set;
	}
}
