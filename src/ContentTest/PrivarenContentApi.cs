using BestHTTP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UniRx;
using Privaren.Networking;

namespace ContentTest
{
	/// <summary>
	/// Main class for loading game content. Use bound interface IPrivarenContentApi.
	/// </summary>
	public class PrivarenContentApi : IPrivarenContentApi
	{
		/// <summary>
		/// LoadContent stores this so ReloadContent can repeat the last load.
		/// </summary>
		UserSelectedContentSources m_Files;

		/// <summary>
		/// Complete load of all resources required for a given content. Gives back an observable to 
		/// load the data. 
		/// </summary>
		/// <param name="files">Song files including single exercise file paths for the content</param>
		/// <returns>An observable of loaded content data to retrieve</returns>
		public IObservable<LoadedContent> LoadContent(UserSelectedContentSources files)
		{
			m_Files = files;
			// CombineLatest fires only once all three loaders have emitted. With these
			// single-value sources the selector runs once per subscription. An exception thrown in
			// the selector, or a loader error, reaches the subscriber as OnError.
			return Observable.CombineLatest(
				LoadBackingTrack(files.BackingTrackPath),
				LoadScoreFile(files.ScorePath),
				LoadClickFile(files.ClickFilePath),
				Observable.Return(files.TrackId),
				(backingTrack, scoreFile, alignmentMetaData, trackId) =>
				{
					var exerciseInfo = new Song
					{
						ExerciseTrackId = trackId,
						AlignmentMetaDataInfo = alignmentMetaData,
						ContainsAudio = true
					};

					ExerciseDataNew songAndScore;

					switch (scoreFile.ScoreType)
					{
						// The .gpx files arrive here already converted to gp5 bytes and tagged
						// GpFile.
						case ScoreType.GpFile: songAndScore = ExerciseDataLoader.ParseBytesEfToExerciseData(exerciseInfo, scoreFile.ScoreFileBytes); break;
						case ScoreType.Xml: songAndScore = ExerciseDataLoader.ParseBytesMxlToExerciseData(exerciseInfo, MusicScore.Utilities.CompressMusicXmlToMxl("score.xml", scoreFile.ScoreFileBytes)); break;
						case ScoreType.Mxl: songAndScore = ExerciseDataLoader.ParseBytesMxlToExerciseData(exerciseInfo, scoreFile.ScoreFileBytes); break;
						default: throw new NotSupportedException("score type not supported: " + scoreFile.ScoreType);
					}

					// check if the score has any track
					bool trackIdIsValid = songAndScore.Score.TrackCount > 0;
					if (!trackIdIsValid) throw new Exception("score file does not have any track!");

					// check if trackId is a valid for Exercise configs
					int minimumTrack = 0;
					// Valid ids run from 0 to TrackCount-1. With 3 tracks, trackId 3 is rejected.
					int maximumTrack = songAndScore.Score.TrackCount - 1;
					if (trackId < minimumTrack || trackId > maximumTrack)
						throw new ArgumentOutOfRangeException("invalid trackId: out of range (" + minimumTrack + "-" + maximumTrack + ")");

					// check if track is valid for TimeAligmentMetaData
					if (exerciseInfo.AlignmentMetaDataInfo != null && exerciseInfo.AlignmentMetaDataInfo.measureIndexes.Length > songAndScore.Score.Parts[trackId].Measures.Count)
						throw new Exception("alignment(click.txt) cannot have more measures than actual score");

					var exerciseSequence = songAndScore.ToExerciseEvents();
					var songData = new LoadedSongData(songAndScore.Song, songAndScore, backingTrack, exerciseSequence, null, null);
					var loadedContent = new LoadedContent
					{
						BackingTrack = backingTrack,
						SongAndScore = songAndScore,
						ExerciseData = exerciseSequence,
						LoadedSongData = songData,
					};
					return loadedContent;

				}
			);
		}

		/// <summary>
		/// Reload the selected content if the content load was previously started
		/// </summary>
		/// <returns>An observable of loaded content</returns>
		public IObservable<LoadedContent> ReloadContent()
		{
			// we need to have previously loaded in order to reload!
			if (m_Files == null)
			{
				return Observable.Throw<LoadedContent>(new InvalidOperationException("Must be loaded first in order to be able to reload!"));
			}
			return LoadContent(m_Files);
		}

		/// <summary>
		/// Load content backing audio file to backing track
		/// </summary>
		IObservable<ReferenceCounted<BackingTrackSong>> LoadBackingTrack(
			string path)
		{
			return Observable.Defer(() =>
			{
				// The file is opened at 44100. Defer delays opening until subscription, so each
				// load or reload opens a fresh file.
				var nativeAudioFile = new NativeAudioFile(path, 44100, false);

				// The track receives nativeAudioFile.Dispose. LoadedContent.Dispose releases this
				// reference.
				var referenceCounted = ReferenceCounted<BackingTrackSong>.Create(
					new Mp3Song(nativeAudioFile));

				return Observable.Return(referenceCounted);
			});
		}

		/// <summary>
		/// Loads the score file, converting .gpx files to gp5 through the server.
		/// </summary>
		IObservable<ScoreFile> LoadScoreFile(string filePath)
		{
			return Observable.Defer(() =>
			{
				// Request conversion from .gpx file
				var scoreType = ScoreType.GpFile;
				// Extension checks ignore case. Anything not ending in .xml or .mxl, including
				// .gpx, is tagged GpFile.
				if (filePath.ToLower().EndsWith(".xml"))
					scoreType = ScoreType.Xml;
				if (filePath.ToLower().EndsWith(".mxl"))
					scoreType = ScoreType.Mxl;
				bool convertFromGpx = filePath.ToLower().EndsWith(".gpx");

				// This read happens inside Defer, so a missing or unreadable file surfaces as
				// OnError rather than throwing at call time.
				var scoreFileBytes = File.ReadAllBytes(filePath);

				if (convertFromGpx)
				{
					var scoreFileBase64 = Convert.ToBase64String(scoreFileBytes);

					// The server sends the gp5 bytes back as base64. The original .gpx bytes are
					// only the upload payload.
					return HTTP.RequestJson<CreateContentMenuPage.GpxProcessorResponse>(
						new APIParameterBuilder().UsingMethod(HTTPMethod.Post)
							.WithAPIParameter("data_base64", scoreFileBase64)
							.WithAPIParameter("input_format", "gpx")
							.WithAPIParameter("output_format", "gp5")
							.ToRequest("/songs/gp/convert"))
						.Select(response => Convert.FromBase64String(response.Data.Base64DataString))
						.Select(bytes => new ScoreFile { ScoreFileBytes = bytes, ScoreType = scoreType });
				}
				else
				{
					return Observable.Return(new ScoreFile { ScoreFileBytes = scoreFileBytes, ScoreType = scoreType });
				}
			});
		}

		/// <summary>
		/// Load alignment click file to alignment meta data from script API
		/// </summary>
		IObservable<AlignmentMetaData> LoadClickFile(
			string path)
		{
			// A click file is optional. A null alignment skips the measure-count check and still
			// lets CombineLatest fire.
			if (string.IsNullOrEmpty(path))
				return Observable.Return<AlignmentMetaData>(null);

			return Observable.Defer(() =>
			{
				var bytes = File.ReadAllBytes(path);
				var base64 = Convert.ToBase64String(bytes);
				var request = new GenericParameterBuilder()
					.UsingMethod(HTTPMethod.Post)
					.WithJsonPayload(new Dictionary<string, string> { { "tempo_track_b64", base64 } })
					.ToRequest("https://admin.musicservice.example/admin/songs/alignment/fromclick");
				var alignemntResult = HTTP.RequestJson<ClickAlignmentWrapper>(request);
				// Only the inner data object is kept; the aligner version is dropped.
				var alignmentMetaData = alignemntResult.Select(response => response.Data.AlignmentDataWrapper.AlignmentData);
				return alignmentMetaData;
			});
		}

		enum ScoreType { GpFile, Xml, Mxl }

		class ScoreFile
		{
			public byte[] ScoreFileBytes { get; set; }
			public ScoreType ScoreType { get; set; }
		}

		class ClickAlignmentWrapper
		{
			[JsonProperty("alignment")]
			public AlignmentDataWrapperWrapper AlignmentDataWrapper { get; set; }

			public class AlignmentDataWrapperWrapper
			{
				[JsonProperty("alignerVersion")]
				public string Version { get; set; }

				[JsonProperty("data")]
				public AlignmentMetaData AlignmentData { get; set; }
			}
		}
	}

	/// <summary>
	/// A loaded content holder you use as a result from combining all the containing 
	/// observable streams.
	/// </summary>
	public class LoadedContent : IDisposable
	{
		public ReferenceCounted<BackingTrackSong> BackingTrack { get; set; }
		public ExerciseDataNew SongAndScore { get; set; }
		public ExerciseData ExerciseData { get; set; }
		public LoadedSongData LoadedSongData { get; set; }

		/// <summary>
		/// Only the backing track is released here; the other members are left as they are.
		/// </summary>
		public void Dispose()
		{
			if (BackingTrack != null) BackingTrack.Dispose();
		}
	}
}
