/// <summary>
/// A choice of the song filter page: song types (user created, in syllabus, in challenge, Premium+,
/// pitch range match) and backing tracks (audio, video). Song lists join the names with spaces.
/// </summary>
public enum SongFilterOption
{
	UserCreated,
	InSyllabus,
	InChallenge,
	PremiumPlus,
	PitchRangeMatch,
	Audio,
	Video
}
