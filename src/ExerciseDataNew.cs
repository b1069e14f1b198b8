/*
 * Bundles a song with its parsed score and the song settings needed to turn it into playable
 * exercise events. Construction copies the track id, strumming mode and alignment from the song
 * and builds time sections from the original score. ToExerciseEvents then passes these, with
 * optional overrides, to ExerciseLoader.
 */
using System.Collections.Generic;
using MusicScore;
using MusicRepresentations;
using PhoneGuitarTab.Tablature.GuitarPro;

public class ExerciseDataNew
{
	public readonly Song Song;

	public readonly Score Score;

	/// <summary>
	/// The score as first parsed, such as the Guitar Pro file itself; for MusicXML songs it is the
	/// same object as Score.
	/// </summary>
	public readonly IScore OriginalScore;

	public readonly int ExerciseTrackId;

	public readonly StrummingDisplayMode StrummingDisplayMode;

	public readonly AlignmentMetaData AlignmentMetaDataInfo;

	public readonly List<MusicScoreTimeSection> IncompleteTimeSections;

	public ExerciseDataNew(Song song, Score score)
		: this(song, score, score)
	{
	}

	public ExerciseDataNew(Song song, IScore originalScore, Score score)
	{
		this.Song = song;
		this.OriginalScore = originalScore;
		this.Score = score;
		this.ExerciseTrackId = song.ExerciseTrackId;
		this.StrummingDisplayMode = song.StrummingDisplayMode;
		this.AlignmentMetaDataInfo = song.AlignmentMetaDataInfo;
		this.IncompleteTimeSections = originalScore.CreateTimeSections(song.AlignmentMetaDataInfo, song.ExerciseTrackId);
	}

	public static ExerciseDataNew FromGpFile(Song song, GpFile gpFile)
	{
		Score score = GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(gpFile);
		return new ExerciseDataNew(song, gpFile, score);
	}

	public static ExerciseDataNew CustomSongFromScore(Song song, IScore score)
	{
		// If the given score is not a Score, the Score field is null and only OriginalScore is
		// set.
		return new ExerciseDataNew(song, score, score as Score);
	}

	public ExerciseData ToExerciseEvents(int[] partsToPlay = null, int? overrideStaff = null, bool editedExercise = false, int? overrideExerciseTrackId = null, bool ExtractOriginalGuitarBeforeSplit = true)
	{
		int exerciseTrackId = overrideExerciseTrackId.HasValue ? overrideExerciseTrackId.Value : this.ExerciseTrackId;
		// With ExtractOriginalGuitarBeforeSplit, the original score is used when it is itself a
		// Score, otherwise Score; without it, Score is always used.
		ExerciseLoader.Args args = new ExerciseLoader.Args(ExtractOriginalGuitarBeforeSplit ? this.OriginalScore as Score ?? this.Score : this.Score, this.AlignmentMetaDataInfo, exerciseTrackId, this.Song.Instrument, this.StrummingDisplayMode).OverrideStaff(overrideStaff).ForSkillTest(this.Song.IsSkillTest).SelectParts(partsToPlay).ForNativeFingering(this.Song.Instrument, this.Song.Level, this.Song.SongMeta.IsMelodyTranscribed, this.Song.IsUserSong);
		return ExerciseLoader.ScoreToExerciseEvents(args, editedExercise);
	}
}
