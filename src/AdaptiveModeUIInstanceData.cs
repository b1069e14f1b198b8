/// <summary>
/// What an instance of the adaptive mode screen is opened with; the screen is opened without
/// arguments, so it holds nothing.
/// </summary>
public class AdaptiveModeUIInstanceData
{
}
