/// <summary>
/// Opens the song creator with the link's function key, but only for string instrument users;
/// others get a popup naming their current instrument.
/// </summary>
public class SongCreatorFollower : Follower
{
    /// <summary>
    /// The route always supplies the upload segment, so no parameterless constructor is needed.
    /// </summary>
    public SongCreatorFollower(string functionKey)
    {
        FunctionKey = functionKey;
    }

    public string FunctionKey { get; private set; }

    public override void Follow()
    {
        if (!UserInstruments.IsStringInstrumentUser)
        {
            GenericChoicePopup
                .Show
                ("This feature is not available on " +
                 InstrumentEx.DisplayString(ProfileManager.CurrentInstrument),
                    "Song Creator is currently only available for guitar, bass and ukulele.",
                    new[] { "OK" }, null, false);
            return;
        }

        SongMenuPage.GoToSongCreator(FunctionKey);
    }
}
