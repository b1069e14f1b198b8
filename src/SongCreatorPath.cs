/// <summary>
/// Starts the song creator upload flow for the "upload" key by logging a create click and showing
/// the backing track page with chords. Users who are not string-instrument users get a popup naming
/// their current instrument instead. A null key or any other key does nothing.
/// </summary>
public class SongCreatorPath : DeepLinkPath
{
    public SongCreatorPath(string functionKey)
    {
        FunctionKey = functionKey;
    }

    public string FunctionKey { get; private set; }

    public override void Follow(string origin)
    {
        if (!InstrumentUtilities.IsStringInstrumentUser)
        {
            GenericChoicePopup.Show("This feature is not available on " + ProfileManager.CurrentInstrument.DisplayString(), "Song Creator is currently only available for guitar, bass and ukulele.", new[] { "OK" }, null, false);
            return;
        }

        if (FunctionKey == null)
            return;

        if (FunctionKey == "upload")
        {
            SongAnalytics.SongCreateClick();
            BackingTrackMenuPage.Show(null, MusicTyping.ChordContours.Chords, true);
        }
    }
}
