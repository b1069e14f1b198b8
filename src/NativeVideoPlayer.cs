/// <summary>
/// A menu page with no members of its own beyond what MenuPage supplies.
/// </summary>
public class NativeVideoPlayer : MenuPage<NativeVideoPlayer>
{
}
