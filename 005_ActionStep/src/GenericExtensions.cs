public static class GenericExtensions
{
    public static string LowerName(this ULGIARe platform)
    {
        // Enum name lower-cased using the current culture.
        return platform.ToString().ToLower();
    }

    public static string Name(this ULGIARe platform)
    {
        return platform.ToString();
    }
}
