/// <summary>
/// Gives a Genre value's enum name as written or in lowercase.
/// </summary>
public static class GenericExtensions
{
    public static string LowerName(this Genre platform)
    {
        return platform.ToString().ToLower();
    }

    public static string Name(this Genre platform)
    {
        return platform.ToString();
    }
}
