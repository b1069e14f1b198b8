/// <summary>
/// Who a collection comes from: the game's own pages (made by its admins) or a user.
/// </summary>
public enum LineageType
{
    Admin_pages,
    User
}
