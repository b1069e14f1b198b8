// Obfuscated name with no plain declaration, written from its callers: GuidePopup points its
// bubble with PointDirection (the side the pointer sits on). Other members of this class (used by other
// files) are not written here.
public static partial class GEaJDTf
{
    /// <summary>The side of a guide popup its pointer shows on.</summary>
    public enum PointDirection
    {
        UP,
        DOWN,
        LEFT
    }
}
