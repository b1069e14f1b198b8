/// <summary>
/// Menu page that helps the user with setting their vocal range.
/// </summary>
public class VoiceRangeMenuPage : VoiceRangeGenericMenuPage<VoiceRangeMenuPage>
{
}
