/*
 * Keeps one MIDI player component on this game object for each part of a MusicXML score or each
 * track of a Guitar Pro file, plus a metronome player appended last. Every load first destroys the
 * previous players and then adds the new ones in source order, so list positions match the
 * source's track indices. exerciseTrackId and metronomeTrackId are list positions. The getters and
 * PlaybackBackgroundTracks use them to tell the exercise and metronome players apart from the
 * background tracks.
 */
using System;
using System.Collections.Generic;
using MusicScore;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

public class BackgroundTrackSynthesizer : MonoBehaviour
{
	/// <summary>
	/// List position of the metronome, which is the last entry after a load; null when nothing is
	/// loaded.
	/// </summary>
	private int? metronomeTrackId;

	/// <summary>
	/// Copied from the load call's track index without a range check; null after
	/// DestroyTrackPlayers.
	/// </summary>
	private int? exerciseTrackId;

	private readonly List<IMidiPlayer> trackSynthesizers = new List<IMidiPlayer>();

	public IMidiPlayer GetExerciseTrackSynthesizer()
	{
		return TryGetSynthesizerAtIndex(exerciseTrackId);
	}

	public IMidiPlayer GetMetronomeTrackSynthesizer()
	{
		return TryGetSynthesizerAtIndex(metronomeTrackId);
	}

	/// <summary>
	/// Gives null for an unset, negative or out-of-range index, so the getters return null before
	/// any load or when the exercise index exceeds the track count.
	/// </summary>
	private IMidiPlayer TryGetSynthesizerAtIndex(int? index)
	{
		if (!index.HasValue || index < 0)
		{
			return null;
		}
		if (index.HasValue && index < trackSynthesizers.Count)
		{
			return trackSynthesizers[index.Value];
		}
		return null;
	}

	public void PlaybackBackgroundTracks(bool playback)
	{
		for (int i = 0; i < trackSynthesizers.Count; i++)
		{
			// Only background tracks are switched; the exercise and metronome players keep their
			// own DoPlay, which starts false for the metronome.
			if (i != metronomeTrackId && i != exerciseTrackId)
			{
				trackSynthesizers[i].DoPlay = playback;
			}
		}
	}

	public void SetPlaybackPosition(TimeSpan time)
	{
		// Every player gets the same position, including the metronome and the exercise track.
		int count = trackSynthesizers.Count;
		for (int i = 0; i < count; i++)
		{
			trackSynthesizers[i].SetPlaybackPosition(time);
		}
	}

	public void LoadExerciseData(ExerciseScoreData exerciseData, MusicScoreTimeGrid map = null)
	{
		// Without a supplied grid, one is built from the exercise data and handed to whichever
		// loader runs.
		if (map == null)
		{
			map = exerciseData.CreateTimeGrid();
		}
		// Dispatches on the runtime type of exerciseData: MusicXML data and Guitar Pro data each
		// go to their loader, and any other type throws ArgumentException.
		TypeHelpers.Match(exerciseData, delegate(XmlExerciseData scoreDatum)
		{
			LoadMusicXmlFile(scoreDatum.MusicXmlScore, exerciseData.ExerciseTrackId, map);
		}, delegate(GpExerciseData tablatureDatum)
		{
			LoadGuitarProFile(tablatureDatum.GuitarProFile, exerciseData.ExerciseTrackId, map);
		}, delegate
		{
			throw new ArgumentException("data");
		});
	}

	public void LoadMusicXmlFile(Score score, int exerciseTrackIndex, MusicScoreTimeGrid measureStartTimeCalculator)
	{
		// Players are torn down even when score is null, which leaves nothing loaded.
		DestroyTrackPlayers();
		if (score != null)
		{
			MusicScore.Utilities.CalculateMeasureTickableTimesInSeconds(score, score.CreateTimeGrid(null));
			exerciseTrackId = exerciseTrackIndex;
			for (int i = 0; i < score.Parts.Count; i++)
			{
				Part part = score.Parts[i];
				int? midiProgram = null;
				if (part.MidiInstrument != null && part.MidiInstrument.Length > 0 && part.MidiInstrument[0] != null && !string.IsNullOrEmpty(part.MidiInstrument[0].MidiProgram))
				{
					// An unparsable program string leaves midiProgram null, so the part falls back
					// to the instrument-based default below.
					midiProgram = (int.TryParse(part.MidiInstrument[0].MidiProgram, out var result) ? new int?(result) : ((int?)null));
				}
				// A parsed program wins. Otherwise the profile's current instrument picks it: 24
				// for guitar, 32 for bass, 128 for drums, and 0 for piano or anything else. Every
				// part is created with both the guitar and drums flags false.
				MusicScoreTrackSynthesizer musicScoreTrackSynthesizer = (midiProgram.HasValue ? AddMSTrackSynthesizer(part, int.Parse(part.MidiInstrument[0].MidiProgram), instrumentIsGuitar: false, isDrumsTrack: false) : ((ProfileManager.CurrentInstrument == Instrument.Guitar) ? AddMSTrackSynthesizer(part, 24, instrumentIsGuitar: false, isDrumsTrack: false) : ((ProfileManager.CurrentInstrument != Instrument.Bass) ? ((ProfileManager.CurrentInstrument == Instrument.Drums) ? AddMSTrackSynthesizer(part, 128, instrumentIsGuitar: false, isDrumsTrack: false) : ((ProfileManager.CurrentInstrument != Instrument.Piano) ? AddMSTrackSynthesizer(part, 0, instrumentIsGuitar: false, isDrumsTrack: false) : AddMSTrackSynthesizer(part, 0, instrumentIsGuitar: false, isDrumsTrack: false))) : AddMSTrackSynthesizer(part, 32, instrumentIsGuitar: false, isDrumsTrack: false))));
				// Only the exercise part is forced to full volume; other parts keep whatever
				// TrackVolume the new player starts with.
				if (i == exerciseTrackIndex)
				{
					musicScoreTrackSynthesizer.TrackVolume = 1f;
				}
			}
			AddMetronomePlayer();
		}
	}

	public void LoadGuitarProFile(GpFile file, int exerciseTrackIndex, MusicScoreTimeGrid measureStartTimeCalculator, bool muteTab = true)
	{
		DestroyTrackPlayers();
		if (file != null)
		{
			exerciseTrackId = exerciseTrackIndex;
			for (int i = 0; i < file.Body.Tracks.Length; i++)
			{
				Track track = file.Body.Tracks[i];
				bool isDrumsTrack = track.IsDrumsTrack;
				MidiChannel midiChannel = file.Header.AdditionalInfo.MidiChannels[track.Channel];
				// A channel instrument of -1 is replaced with program 29.
				int instrumentIndex = ((midiChannel.Instrument == -1) ? 29 : midiChannel.Instrument);
				bool instrumentIsGuitar = MidiUtilities.InstrumentIsGuitar(instrumentIndex);
				GuitarProTrackSynthesizer guitarProTrackSynthesizer = AddGPTrackSynthesizer(file, i, measureStartTimeCalculator, instrumentIndex, instrumentIsGuitar, isDrumsTrack);
				if (i == exerciseTrackIndex)
				{
					guitarProTrackSynthesizer.TrackVolume = 1f;
				}
				else
				{
					// Maps the channel volume to 0 to 1 by dividing by 15, so a volume of 12 gives
					// 0.8 and anything from 15 up gives 1.
					guitarProTrackSynthesizer.TrackVolume = Mathf.Clamp(midiChannel.Volume / 15f, 0f, 1f);
				}
			}
			AddMetronomePlayer();
		}
	}

	private GuitarProTrackSynthesizer AddGPTrackSynthesizer(GpFile file, int trackIndex, MusicScoreTimeGrid measureStartTimeCalculator, int instrumentIndex, bool instrumentIsGuitar, bool isDrumsTrack)
	{
		GuitarProTrackSynthesizer guitarProTrackSynthesizer = base.gameObject.AddComponent<GuitarProTrackSynthesizer>();
		// The last argument is 6 for guitar instruments and 1 otherwise.
		guitarProTrackSynthesizer.Initialize(instrumentIndex, instrumentIsGuitar, isDrumsTrack, instrumentIsGuitar ? 6 : 1);
		guitarProTrackSynthesizer.SetGuitarProFileAndTrack(file, trackIndex, measureStartTimeCalculator);
		trackSynthesizers.Add(guitarProTrackSynthesizer);
		return guitarProTrackSynthesizer;
	}

	private MusicScoreTrackSynthesizer AddMSTrackSynthesizer(Part part, int instrumentIndex, bool instrumentIsGuitar, bool isDrumsTrack)
	{
		MusicScoreTrackSynthesizer musicScoreTrackSynthesizer = base.gameObject.AddComponent<MusicScoreTrackSynthesizer>();
		musicScoreTrackSynthesizer.Initialize(instrumentIndex, instrumentIsGuitar, isDrumsTrack, instrumentIsGuitar ? 6 : 1);
		musicScoreTrackSynthesizer.SetPart(part);
		trackSynthesizers.Add(musicScoreTrackSynthesizer);
		return musicScoreTrackSynthesizer;
	}

	private GPMetronomePlayer AddMetronomePlayer()
	{
		GPMetronomePlayer gPMetronomePlayer = base.gameObject.AddComponent<GPMetronomePlayer>();
		gPMetronomePlayer.DoPlay = false;
		trackSynthesizers.Add(gPMetronomePlayer);
		metronomeTrackId = trackSynthesizers.Count - 1;
		return gPMetronomePlayer;
	}

	public void DestroyTrackPlayers()
	{
		exerciseTrackId = null;
		metronomeTrackId = null;
		foreach (IMidiPlayer trackSynthesizer in trackSynthesizers)
		{
			// Entries that are not Unity objects are not destroyed, but the Clear below still
			// removes every entry from the list.
			UnityEngine.Object unityObject = trackSynthesizer as UnityEngine.Object;
			if (unityObject != null)
			{
				UnityEngine.Object.Destroy(unityObject);
			}
		}
		trackSynthesizers.Clear();
	}

	public void SetMidiTransposeSemitones(int offset)
	{
		for (int i = 0; i < trackSynthesizers.Count; i++)
		{
			// Only Guitar Pro players take the offset; players of other types are skipped.
			GuitarProTrackSynthesizer guitarProTrackSynthesizer = trackSynthesizers[i] as GuitarProTrackSynthesizer;
			if (guitarProTrackSynthesizer != null)
			{
				guitarProTrackSynthesizer.MidiTransposeSemitones = offset;
			}
		}
	}
}
