/// <summary>
/// Opens the tuner page and marks it as opened from a deep link.
/// </summary>
public class TunerPath : DeepLinkPath
{
    public override void Follow(string origin)
    {
        TunerMenuPage<TunerMenuPage>.Show(TunerUIType.DeepLink);
    }
}
