/// <summary>
/// The status of a tuner connected over Wi-Fi, one for the MainMenu scene; the kept files call
/// none of its members yet.
/// </summary>
public class WiFiTunerStatusProvider
{
}
