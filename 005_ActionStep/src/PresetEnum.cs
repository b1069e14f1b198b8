/// <summary>
/// The effect presets of the mixer. The guitar presets come first in the order the mixer steps
/// through them; FeedthroughReverb is the voice preset. The names are stored in PlayerPrefs and
/// sent to analytics.
/// </summary>
public enum PresetEnum
{
    Feedthrough,
    Pop,
    Rock,
    Cowboy,
    FeedthroughReverb
}
