/// <summary>
/// The kind of track a song upload is, sent to the server as a number ("type"). User songs are
/// uploaded as the whole ensemble (Tutti); the sources name no other kind and give no number, so
/// Tutti is the first value (0).
/// </summary>
public enum TrackType
{
    Tutti
}
