using Newtonsoft.Json;

/// <summary>
/// Contains data about a content owner.
/// </summary>
public class ContentOwnerData
{
	/// <summary>
	/// IsBondedToCurrentUser is ignored by JSON, so it keeps the value given here, which defaults
	/// to false, or one set later. Username has no JsonProperty name and maps by its C# name.
	/// </summary>
	public ContentOwnerData(string userId, string username, bool isProfilePrivate, bool isBondedToCurrentUser = false)
	{
		this.UserId = userId;
		this.Username = username;
		this.IsProfilePrivate = isProfilePrivate;
		this.IsBondedToCurrentUser = isBondedToCurrentUser;
	}

	/// <summary>
	/// Unique identifier of the user.
	/// </summary>
	[JsonProperty("user_id")]
	public string UserId { get; set; }

	/// <summary>
	/// The username of the user.
	/// </summary>
	public string Username { get; set; }

	/// <summary>
	/// True if user's profile is private.
	/// </summary>
	[JsonProperty("is_private")]
	public bool IsProfilePrivate { get; set; }

	/// <summary>
	/// True if user is bonded to current user.
	/// </summary>
	[JsonIgnore]
	public bool IsBondedToCurrentUser { get; set; }

	public override string ToString()
	{
		return string.Format("[ContentOwnerData: UserId={0}, Username={1}, IsProfilePrivate={2}, IsBondedToCurrentUser={3}]", this.UserId, this.Username, this.IsProfilePrivate, this.IsBondedToCurrentUser);
	}
}
