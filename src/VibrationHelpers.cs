/// <summary>
/// Words for what a string instrument's transcription detects, as the editor's buttons and
/// prompts say them: on bass the chords are bass notes.
/// </summary>
public static class VibrationHelpers
{
	public static string GetInstrumentTypeString(MusicTyping.ChordContours type)
	{
		switch (type)
		{
			case MusicTyping.ChordContours.Chords:
				return ProfileManager.CurrentInstrument == Instrument.Bass ? "bass notes" : "chords";
			default:
				return type.ToString().ToLower();
		}
	}
}
