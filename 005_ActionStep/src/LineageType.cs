/// <summary>
/// Who a collection comes from: the game's own catalogue or a user.
/// </summary>
public enum LineageType
{
    Curated,
    User
}
