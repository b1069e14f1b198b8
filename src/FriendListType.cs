/// <summary>
/// Which of the user's social lists to show; the lower-case name is the server's route segment
/// ("/profile/followers", "/profile/following").
/// </summary>
public enum FriendListType
{
    Followers,
    Following
}
