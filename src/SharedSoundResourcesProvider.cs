/// <summary>
/// Sound resources shared by the scene's code outside injection: the scene's player synth, the same
/// proxy that the MainMenu scene's container hands to injected code.
/// </summary>
public static class SharedSoundResourcesProvider
{
    public static PlayerSynthProxy PlayerSynth { get; set; }
}
