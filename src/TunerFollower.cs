/// <summary>
/// Opens the tuner page, telling it the entry point is a deep link.
/// </summary>
public class TunerFollower : Follower
{
    public TunerFollower()
    {
    }

    public override void Follow()
    {
        TunerMenuPage<TunerMenuPage>.Show(TunerEntryPoint.DeepLink);
    }
}
