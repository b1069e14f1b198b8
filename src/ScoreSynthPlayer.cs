/*
 * Builds playback players that turn a score part or a Guitar Pro track into timed synth notes and
 * pitch bends, then hands them to the NotePlayer base with a map from voice index to synth. Both
 * factories give each string its own voice and synth where string data exists, and fall back to a
 * single shared voice otherwise. Notes are filtered, given audio start and end times and ordered
 * by start, while bends are grouped per voice in lists that stay null for voices with no bends.
 * The player owns its synths and releases them on Dispose or finalization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MusicRepresentations;
using MusicScore;
using UnityEngine;
using GuitarPro = PhoneGuitarTab.Tablature.GuitarPro;

public class ScoreSynthPlayer : NotePlayer, IDisposable
{

    /// <summary>
    /// Synths created by the factory methods and owned by this player; Dispose and the finalizer
    /// release them through SafeDisposeAll.
    /// </summary>
    List<ISynth> synths;
    /// <summary>
    /// Private, so players come only from FromPart or FromGuitarProTrack; synthForVoice maps a
    /// note's voice index to the synth that plays it, and pitchBends holds one list per voice, null
    /// where that voice has no bends.
    /// </summary>
    private ScoreSynthPlayer(List<ISynth> synths, Func<int, ISynth> synthForVoice, List<SynthNote> notes, List<List<PitchBend>> pitchBends = null, float volume = 1) : base(notes, synthForVoice, pitchBends, volume)
    {
        this.synths = synths;
    }
    public static ScoreSynthPlayer FromPart(Part part, bool doPlay = true)
    {
        var instrument = SelectSynthType(part);
        // Defaults for a part without string data: one voice, played by one synth that is given 16
        // as its voice count.
        var voicesPerSynth = (byte) 16;
        var numVoices = 1;
        // With open-string data each string becomes its own voice with its own synth of 2 voices,
        // e.g. six open strings give six synths.
        if (part.StaffDetails != null && part.StaffDetails.OpenStringMidiNotes != null)
        {
            numVoices = part.StaffDetails.OpenStringMidiNotes.Count;
            voicesPerSynth = 2;
        }
        var synths = Enumerable.Range(0, numVoices).Select(voice => SynthFactory.SynthForInstrument(instrument, voicesPerSynth)).ToList();
        Predicate<Note> isMuted = IsMutedNote;
        // Keeps only notes that have a pitch, start a tie chain and are not muted, so a tied chain
        // yields one note lasting to TiedAudioEndTimeSeconds; ordering by AudioOnset puts the
        // notes in play order.
        List<Note> playedNotes = part.Measures.SelectMany(measure => (measure as Measure).Notes).Where(note => note.NotePitch != null && note.IsOnsettingNoteByTies() && !isMuted(note)
            ).OrderBy(note => note.AudioOnset).ToList();
        // Voice is the string index only when there are several voices and the note has string
        // data, otherwise 0. Volume is always 1 here, unlike the dynamics used on the Guitar Pro
        // path.
        IEnumerable<SynthNote> synthNotes = playedNotes.Select(note => new SynthNote(TimeRange.FromStartAndEnd(note.AudioOnset, note.TiedAudioEndTimeSeconds()), (int) note.NotePitch.GetMidiPitch(), note.StringAndFret != null && numVoices > 1 ? note.StringAndFret.StringIndex : 0, 1));
        // Bends come only from notes with string data, so a bent note without a string index adds
        // no bend.
        IEnumerable<Note> bentNotes = playedNotes.Where(note => note.StringAndFret != null && note.Bend != null);
        List<List<PitchBend>> pitchBends = ConvertScoreBends(bentNotes, numVoices);
        // The voice lambda indexes synths directly, so every note's voice must be below numVoices.
        return new ScoreSynthPlayer(synths, voice => synths[voice], synthNotes.ToList(), pitchBends) { DoPlay = doPlay };
    }
    public static ScoreSynthPlayer FromGuitarProTrack(GuitarPro.GpFile gpFile, MusicScoreTimeGrid timeGrid, int trackIndex, bool doPlay = true)
    {
        int trackCount = gpFile.Body.Tracks.Length;
        GuitarPro.MeasureTrackPair[] measureTrackPairs = gpFile.Body.MeasureTrackPairs;
        GuitarPro.Track track = gpFile.Body.Tracks[trackIndex];
        // Only the first StringNumber entries of StringTuning are used; tuning[i] is the pitch of
        // open string i, and the count sets the number of voices.
        List<int> tuning = track.StringTuning.ToList().GetRange(0, track.StringNumber);
        List<SynthNote> synthNotes = new List<SynthNote>();
        List<List<PitchBend>> pitchBends = Enumerable.Repeat((List<PitchBend>) null, tuning.Count).ToList();
        // Walks measures in the time grid's rolled-out playback order; rolled-out measures that
        // map to a negative score measure id are skipped.
        for (int rolloutMeasureId = 0; rolloutMeasureId < timeGrid.RolledOutMeasureIds.Length; rolloutMeasureId++)
        {
            int measureId = timeGrid.GetScoreMeasureIdForRolloutMeasureId(rolloutMeasureId);
            if (measureId < 0)
            {
                continue;
            }
            GuitarPro.Measure measure = gpFile.Body.Measures[measureId];
            float measureLength = GuitarProFileTool.GetMeasureLengthIn4thNoteBeats(measure.NumeratorSignature, measure.DenominatorSignature);
            // Pairs are stored measure by measure with every track in each, e.g. with 3 tracks,
            // measure 2 of track 1 is at 2*3+1 = 7.
            GuitarPro.MeasureTrackPair measureTrackPair = measureTrackPairs[measureId * trackCount + trackIndex];
            List<GuitarPro.Beat> beats = measureTrackPair.Beats;
            // Position inside the measure in quarter-note beats, the unit
            // GetAudioTimeForMusicScoreTime takes along with the rolled-out measure id.
            float beatPosition = 0;
            // Ties and tied bends match when times are within 50 ms, since separately computed
            // times need not be equal.
            Func<TimeSpan, TimeSpan, bool> isClose = (first, second) => (first - second).Duration() < TimeSpan.FromMilliseconds(50);
            foreach (GuitarPro.Beat beat in beats)
            {
                float beatLength = GuitarProFileTool.BeatDurationTo4thNotes(beat);
                // Rests and empty beats only move the position on. Reaching the measure length
                // wraps it back by one measure, e.g. in a 4-beat measure a position of 4 becomes
                // 0.
                if (beat.RestBit || beat.EmptyBit)
                {
                    beatPosition += beatLength;
                    if (beatPosition >= measureLength)
                    {
                        beatPosition -= measureLength;
                    }
                    continue;
                }
                TimeSpan start = timeGrid.GetAudioTimeForMusicScoreTime(rolloutMeasureId, beatPosition);
                TimeSpan end = timeGrid.GetAudioTimeForMusicScoreTime(rolloutMeasureId, beatPosition + beatLength);
                TimeRange range = TimeRange.FromStartAndEnd(start, end);
                foreach (GuitarPro.Note note in beat.Notes)
                {
                    if (note.IsDeadNote || note.IsGhostNote)
                    {
                        continue;
                    }
                    // Each string is its own voice, which indexes both pitchBends and the
                    // per-string synths.
                    int voice = note.StringIndex;
                    bool hasBend = note.Effects != null && note.Effects.Bend != null;
                    if (hasBend)
                    {
                        // Bend lists are created only for strings that bend, leaving the others
                        // null.
                        if (pitchBends[voice] == null)
                        {
                            pitchBends[voice] = new List<PitchBend>();
                        }
                        PhoneGuitarTab.Tablature.GuitarPro.BendPoint[] bendPoints = note.Effects.Bend.Points;
                        int maxBend = note.Effects.Bend.GetMaxBendPointValue();
                        // Positions are divided by 60 and values by the largest bend value, e.g.
                        // 50 with a maximum of 100 becomes 0.5; the maximum converted to semitones
                        // sets the bend depth over the beat's time range.
                        pitchBends[voice].AddRange(NotePlayer.CreatePitchBends(bendPoints.Select(point => point.Position / 60f).ToList(), bendPoints.Select(point => (float) point.Value / maxBend).ToList(), GuitarProToMusicScoreConverter.ConvertGPBendValueToSemitones(maxBend), range));
                    }
                    // A tie note adds no note: it stretches the latest note on the same string
                    // that ends close to this beat's start out to this beat's end, and is dropped
                    // if none is found.
                    if (note.IsTieNote)
                    {
                        SynthNote tiedNote = synthNotes.FindLast(synthNote => synthNote.Voice == voice && isClose(synthNote.Position.End, start));
                        if (tiedNote != null)
                        {
                            tiedNote.Position = TimeRange.FromStartAndEnd(tiedNote.Position.Start, end);
                        }
                        // A tied note without its own bend stretches the string's last bend ending
                        // close to this start; a tied note with a bend keeps only the bend added
                        // above.
                        if (pitchBends[voice] != null && !hasBend)
                        {
                            NotePlayer.PitchBend tiedBend = pitchBends[voice].FindLast(bend => isClose(bend.Position.End, start));
                            if (tiedBend != null)
                            {
                                tiedBend.Position = TimeRange.FromStartAndEnd(tiedBend.Position.Start, end);
                            }
                        }
                    }
                    else
                    {
                        float volume = DynamicToVolume(note.Dynamic);

                        // Pitch is the fret added to the open-string pitch, e.g. fret 3 on a
                        // string tuned to 40 gives 43.
                        synthNotes.Add(new SynthNote(range, note.FretNumber + tuning[note.StringIndex], voice, volume));
                    }
                }
                beatPosition += beatLength;
                if (beatPosition >= measureLength)
                {
                    beatPosition -= measureLength;
                }
            }
        }
        // Sorted by start time so the player gets notes in play order; List.Sort is not stable, so
        // notes with equal starts may swap.
        synthNotes.Sort((first, second) =>
            {
                TimeRange position = first.Position;
                TimeSpan start = position.Start;
                return start.CompareTo(second.Position.Start);
            }
        );
        // The track's MIDI channel supplies both the instrument and the track volume.
        GuitarPro.MidiChannel midiChannel = gpFile.Header.AdditionalInfo.MidiChannels[track.Channel];
        ScoreSynthPlayer player = null;
        // Drum tracks share one percussion synth given 16 as its voice count; every voice maps to
        // it and no pitch bends are passed.
        if (track.IsDrumsTrack)
        {
            ISynth percussionSynth = SynthFactory.SynthForPercussion(16);
            player = new ScoreSynthPlayer(new List<ISynth> { percussionSynth }, voice => percussionSynth, synthNotes);
        }
        else
        {
            // An instrument of -1 falls back to overdriven guitar; any other value is cast to a
            // MIDI instrument.
            MidiUtilities.MidiInstrument instrument = midiChannel.Instrument == -1 ? MidiUtilities.MidiInstrument.OverdrivenGuitar : (MidiUtilities.MidiInstrument) midiChannel.Instrument;
            List<ISynth> synths = Enumerable.Range(0, tuning.Count).Select(voice => SynthFactory.SynthForInstrument(instrument, 2)).ToList();
            player = new ScoreSynthPlayer(synths, voice => synths[voice], synthNotes, pitchBends);
        }
        player.DoPlay = doPlay;
        // Channel volume is divided by 15 and capped at 1, e.g. 12 gives 0.8 and 20 gives 1.
        player.TrackVolume = Math.Min(midiChannel.Volume / 15f, 1);
        return player;
    }

    /// <summary>
    /// Runs the same release as Dispose when a player is collected without having been disposed.
    /// </summary>
    ~ScoreSynthPlayer()
    {
        Dispose();
    }

    public void Dispose()
    {
        Disposable.SafeDisposeAll(ref synths);
    }
    /// <summary>
    /// A parseable program number on the part's first MIDI instrument wins; otherwise
    /// ProfileManager.CurrentInstrument decides, with guitar and ukulele both mapped to nylon
    /// guitar and any other instrument to grand piano.
    /// </summary>
    private static MidiUtilities.MidiInstrument SelectSynthType(Part part)
    {
        int program;
        if (part.MidiInstrument != null && part.MidiInstrument.Length > 0 && part.MidiInstrument[0] != null && !string.IsNullOrEmpty(part.MidiInstrument[0].MidiProgram) && Int32.TryParse(part.MidiInstrument[0].MidiProgram, out program))
        {
            return (MidiUtilities.MidiInstrument) program;
        }
        switch (ProfileManager.CurrentInstrument)
        {
            case Instrument.Guitar:
            {
                return MidiUtilities.MidiInstrument.AcousticNylonGuitar;
            }
            case Instrument.Bass:
            {
                return MidiUtilities.MidiInstrument.AcousticBass;
            }
            case Instrument.Ukulele:
            {
                return MidiUtilities.MidiInstrument.AcousticNylonGuitar;
            }
            case Instrument.Voice:
            {
                return MidiUtilities.MidiInstrument.SynthVoice;
            }
            default:
            {
                return MidiUtilities.MidiInstrument.AcousticGrandPiano;
            }
        }
    }

    /// <summary>
    /// Steps of 0.1 around mezzo-forte at 1, from 0.6 for ppp to 1.3 for fff; no dynamic or an
    /// unlisted one plays at 1.
    /// </summary>
    private static float DynamicToVolume(GuitarPro.Dynamic dynamic)
    {
        switch (dynamic)
        {
            case GuitarPro.Dynamic.Fff:
                return 1.3f;
            case GuitarPro.Dynamic.Ff:
                return 1.2f;
            case GuitarPro.Dynamic.F:
                return 1.1f;
            case GuitarPro.Dynamic.Mf:
                return 1f;
            case GuitarPro.Dynamic.Mp:
                return 0.9f;
            case GuitarPro.Dynamic.P:
                return 0.8f;
            case GuitarPro.Dynamic.Pp:
                return 0.7f;
            case GuitarPro.Dynamic.Ppp:
                return 0.6f;
            case GuitarPro.Dynamic.None:
                return 1f;
            default:
                return 1f;
        }
    }

    /// <summary>
    /// Each bent note gets the default bend shape across its full tied length. A set BendType
    /// selects the release shape instead. With one voice, every bend goes to voice 0. Otherwise the
    /// string index must be below voiceCount.
    /// </summary>
    static List<List<PitchBend>> ConvertScoreBends(IEnumerable<Note> bentNotes, int voiceCount)
    {
        // One slot per voice, left null unless a note on that voice bends.
        List<List<PitchBend>> bendsPerVoice = Enumerable.Repeat((List<PitchBend>) null, voiceCount).ToList();
        foreach (var note in bentNotes)
        {
            float[] amounts = note.Bend.BendType.HasValue ? NotePlayer.DefaultReleaseBendAmounts : NotePlayer.DefaultBendAmounts;
            int voice = voiceCount > 1 ? note.StringAndFret.StringIndex : 0;
            if (bendsPerVoice[voice] == null)
            {
                bendsPerVoice[voice] = new List<NotePlayer.PitchBend>();
            }
            TimeRange range = TimeRange.FromStartAndEnd(note.AudioOnset, note.TiedAudioEndTimeSeconds());
            // The bend spans the note's full tied length, the same range FromPart gives the note
            // itself.
            bendsPerVoice[voice].AddRange(NotePlayer.CreatePitchBends(NotePlayer.DefaultBendPointPositions, amounts, note.Bend.BendAlter, range));
        }
        return bendsPerVoice;
    }
    static bool IsMutedNote(Note note)
    {
        // Only notes with string data can count as muted, either through a muted string or a muted
        // note head.
        return (note.StringAndFret != null && (note.StringAndFret.IsMuted || (note.Head.HasValue && note.Head.Value == NoteHead.Muted)));
    }
}
