/*
 * JSON data carriers: a media link with its type, and a content owner with an id, a name and a
 * privacy flag.
 */
using Newtonsoft.Json;

public class MediaLink
{
	public MediaLink(string url, MediaType type)
	{
		Url = url;
		Type = type;
	}

	/// <summary>
	/// Written and read as the enum member's name rather than its number.
	/// </summary>
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public MediaType Type { get; set; }
	public string Url { get; set; }
}

public class ContentOwnerData {
	public ContentOwnerData(string userId, string username, bool isProfilePrivate, bool isBondedToCurrentUser = false) {
		UserId = userId;
		Username = username;
		IsProfilePrivate = isProfilePrivate;
		IsBondedToCurrentUser = isBondedToCurrentUser;
	}

	[JsonProperty("user_id")]
	public string UserId { get; set; }

	public string Username { get; set; }

	[JsonProperty("is_private")]
	public bool IsProfilePrivate { get; set; }

	/// <summary>
	/// Kept out of JSON entirely, so it is set only through code and defaults to false otherwise.
	/// </summary>
	[JsonIgnore]
	public bool IsBondedToCurrentUser { get; set; }

	public override string ToString() {
		return string.Format("[ContentOwnerData: UserId={0}, Username={1}, IsProfilePrivate={2}, IsBondedToCurrentUser={3}]", UserId, Username, IsProfilePrivate, IsBondedToCurrentUser);
	}
}
