/// <summary>
/// Named presets: feedthrough, clean tube, rock, cowboy, feedthrough with reverb, and debug.
/// </summary>
public enum PresetEnum
{
	Feedthrough,
	CleanTube,
	Rock,
	Cowboy,
	FeedthroughReverb,
	Debug
}
