/// <summary>
/// Gives an ItemKind's enum member name, either as written or in lowercase.
/// </summary>
public static class ItemKindExtensions
{
	public static string ToName(this ItemKind kind)
	{
		return kind.ToString();
	}

	public static string ToLowerName(this ItemKind kind)
	{
		return kind.ToString().ToLower();
	}
}
