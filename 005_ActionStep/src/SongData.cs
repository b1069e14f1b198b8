using System;
using System.Collections.Generic;
using Privaren;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MusicRepresentations;
using MusicScore;

/// <summary>
/// Parsed score plus song settings copied at construction. Later edits to the Song do not
/// change these fields.
/// </summary>
public class SongData
{
	public readonly Song Song;
	public readonly Score Score;
	public readonly IGpLyrics GpLyrics;
	public readonly int ExerciseTrackId;
	public readonly StrummingDisplayMode StrummingDisplayMode;
	public readonly AlignmentMetaData AlignmentMetaDataInfo;
	/// <summary>
	/// Built once in the constructor from the alignment data and exercise track captured there.
	/// </summary>
	public readonly List<MusicScoreTimeSection> IncompleteTimeSections;

	private ChordChartMenuPage.MusicData chordChartData = null;
	/// <summary>
	/// A separate flag, so a null result is cached too and GetMusicData is called at most once.
	/// </summary>
	private bool chordChartDataLoaded = false;

	public SongData(Song song, Score score, IGpLyrics gpLyrics = null) {
		Song = song;
		GpLyrics = gpLyrics;
		Score = score;
		ExerciseTrackId = song.ExerciseTrackId;
		StrummingDisplayMode = song.StrummingDisplayMode;
		AlignmentMetaDataInfo = song.AlignmentMetaDataInfo;
		IncompleteTimeSections = score.CreateTimeSections(song.AlignmentMetaDataInfo, song.ExerciseTrackId);
	}

	public ChordChartMenuPage.MusicData ChordChartData {
		get {
			if (chordChartDataLoaded)
				return chordChartData;
			
			chordChartData = ChordChartMenuPage.GetMusicData (this);
			chordChartDataLoaded = true;

			return chordChartData;
		}
	}
		
	/// <summary>
	/// Same conversion as SongDataCache.FromGuitarPro but without the client-side fingering pass.
	/// </summary>
	public static SongData FromGpFile(Song song, PhoneGuitarTab.Tablature.GuitarPro.GpFile gpFile) {
		// Convert into Music Score
		var score = GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(gpFile);

		return new SongData(song, score, global::GpLyrics.Make(gpFile));
	}

	public ExerciseData CreateExerciseData(int[] selectedParts = null, int? staffOverride = null, bool isPreview = false, int? trackIdOverride = null)
	{
		// trackIdOverride, when given, replaces the song's exercise track.
		int ExerciseTrackI = trackIdOverride.HasValue ? trackIdOverride.Value : ExerciseTrackId;
		var args = new ExerciseLoader.Args(Score, AlignmentMetaDataInfo, ExerciseTrackI, Song.Instrument, StrummingDisplayMode).OverrideStaff(staffOverride).ForSkillTest(Song.IsSkillTest).SelectParts(selectedParts).ForNativeFingering(Song.Instrument, Song.Level, Song.SongMeta.IsMelodyTranscribed, Song.IsUserSong).WithGpLyrics(GpLyrics);
		return ExerciseLoader.ScoreToExerciseEvents(args, isPreview);
	}
}
