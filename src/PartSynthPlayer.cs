/*
 * Builds a synth player for one score part by turning its playable notes into timed synth notes
 * and per-string pitch bends. Create picks the instrument, makes one synth per string (or a single
 * synth when the part has no string tuning), filters and orders the notes by audio onset, and
 * hands everything to the NotePlayer base. The player owns those synths and frees them in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using UnityEngine;
using Bend = PhoneGuitarTab.Tablature.GuitarPro.Bend;
using BendPoint = PhoneGuitarTab.Tablature.GuitarPro.BendPoint;
using Dynamic = PhoneGuitarTab.Tablature.GuitarPro.Dynamic;

public class PartSynthPlayer : NotePlayer, IDisposable
{
  private List<ISynth> synths;

  /// <summary>
  /// A part with string tuning gets one synth per open string with 2 voices each, so a six-string
  /// tuning gives six 2-voice synths. Without tuning it gets one 16-voice synth, and every note
  /// goes to string index 0.
  /// </summary>
  public static PartSynthPlayer Create(Part part, bool play = true, int? voiceType = null, MidiUtilities.MidiInstrument? synthInstrument = null)
  {
    int stringCount = 1;
    int voiceCount = 16;
    if (part.StringTuning != null)
    {
      stringCount = part.StringTuning.OpenStringMidiNotes.Length;
      voiceCount = 2;
    }
    MidiUtilities.MidiInstrument instrument = PartSynthPlayer.GetMidiInstrument(part, voiceType);
    List<ISynth> synths = Enumerable.Range(0, stringCount).Select<int, ISynth>((Func<int, ISynth>) (index => SynthFactory.SynthForInstrument(instrument, voiceCount, synthInstrument))).ToList<ISynth>();
    // A fretted note counts as muted when its string-and-fret is muted or its note head is an X;
    // muted notes are dropped and make no sound.
    Predicate<Note> isMutedNote = (Predicate<Note>) (note => note.StringAndFret != null && (note.StringAndFret.IsMuted || MusicXmlExtensions.IsX(note.Head)));
    // Only notes that start a tie chain are kept, and each is given the end time of its whole
    // chain, so a tied run plays as one sustained note rather than being re-struck.
    List<Note> notes = part.Measures.SelectMany<Measure, Note>((Func<Measure, IEnumerable<Note>>) (measure => (IEnumerable<Note>) measure.Notes)).Where<Note>((Func<Note, bool>) (note => note.NotePitch != null && note.IsOnsettingNoteByTies() && !isMutedNote(note))).OrderBy<Note, TimeSpan>((Func<Note, TimeSpan>) (note => ((MeasureTickable) note).AudioOnset)).ToList<Note>();
    IEnumerable<SynthNote> synthNotes = notes.Select<Note, SynthNote>((Func<Note, SynthNote>) (note => new SynthNote(TimeRange.FromStartAndEnd(((MeasureTickable) note).AudioOnset, note.TiedAudioEndTimeSeconds()), (int) note.NotePitch.GetMidiPitch(), note.StringAndFret != null ? note.StringAndFret.StringIndex : 0, 1f)));
    // Bends are only read from fretted notes, because they are routed by string index.
    IEnumerable<Note> bentNotes = notes.Where<Note>((Func<Note, bool>) (note => note.StringAndFret != null && note.Bend != null));
    List<List<PitchBend>> pitchBends = PartSynthPlayer.CreatePitchBendsByString((IEnumerable<Note>) bentNotes, stringCount);
    // The string-to-synth lookup indexes the same list this player keeps for Dispose, so each
    // string's notes and bends reach the synth created for that string.
    return new PartSynthPlayer(synths, (Func<int, ISynth>) (index => synths[index]), synthNotes.ToList<SynthNote>(), pitchBends) { DoPlay = play };
  }

  private PartSynthPlayer(List<ISynth> synths, Func<int, ISynth> synthForString, List<NotePlayer.SynthNote> notes, List<List<NotePlayer.PitchBend>> pitchBends = null, float volume = 1f)
    : base(notes, synthForString, pitchBends, volume, new TimeSpan?())
  {
    this.synths = synths;
  }

  public void Dispose()
  {
    Disposable.SafeDisposeAll<ISynth>(ref this.synths);
  }

  /// <summary>
  /// Strings with no bent notes keep a null entry rather than an empty list. Each note's
  /// StringIndex must be below stringCount, and bends from several notes on one string are appended
  /// in the order the notes come in.
  /// </summary>
  private static List<List<NotePlayer.PitchBend>> CreatePitchBendsByString(IEnumerable<Note> notes, int stringCount)
  {
    List<List<NotePlayer.PitchBend>> PitchBendsByStringThenPitchBend = Enumerable.Repeat<List<NotePlayer.PitchBend>>((List<NotePlayer.PitchBend>) null, stringCount).ToList<List<NotePlayer.PitchBend>>();
    foreach (Note note in notes)
    {
      int stringIndex = note.StringAndFret.StringIndex;
      if (PitchBendsByStringThenPitchBend[stringIndex] == null)
        PitchBendsByStringThenPitchBend[stringIndex] = new List<NotePlayer.PitchBend>();
      TimeRange timeRange = TimeRange.FromStartAndEnd(((MeasureTickable) note).AudioOnset, note.TiedAudioEndTimeSeconds());
      PitchBendsByStringThenPitchBend[stringIndex].AddRange((IEnumerable<NotePlayer.PitchBend>) PartSynthPlayer.CreateBendPitchBends(note.Bend, timeRange));
    }
    return PitchBendsByStringThenPitchBend;
  }

  /// <summary>
  /// A MIDI program on the part's first instrument wins when it parses as an integer, so "25"
  /// becomes instrument 25. Otherwise the current profile instrument picks a default: piano parts
  /// return Silence, and voice parts use voiceType when given.
  /// </summary>
  private static MidiUtilities.MidiInstrument GetMidiInstrument(Part part, int? voiceType = null)
  {
    int result;
    if (part.MidiInstrument != null && part.MidiInstrument.Length > 0 && (part.MidiInstrument[0] != null && !string.IsNullOrEmpty(part.MidiInstrument[0].MidiProgram)) && int.TryParse(part.MidiInstrument[0].MidiProgram, out result))
      return (MidiUtilities.MidiInstrument) result;
    switch (ProfileManager.CurrentInstrument)
    {
      case Instrument.Guitar:
        return MidiUtilities.MidiInstrument.AcousticGuitarNylon;
      case Instrument.Piano:
        return MidiUtilities.MidiInstrument.Silence;
      case Instrument.Bass:
        return MidiUtilities.MidiInstrument.AcousticBass;
      case Instrument.Voice:
        if (voiceType.HasValue)
          return SynthFactory.MidiInstrumentForVoice(voiceType.Value);
        return MidiUtilities.MidiInstrument.VoiceOohs;
      default:
        return MidiUtilities.MidiInstrument.AcousticGrandPiano;
    }
  }

  /// <summary>
  /// Maps a dynamic marking to a volume multiplier around 1: FFF gives 1.3, and each step down
  /// takes 0.1 off, ending at 0.6 for PPP. MF, None and unlisted values give 1.
  /// </summary>
  private static float GetDynamicVolume(Dynamic dynamic)
  {
    switch (dynamic)
    {
      case Dynamic.FFF:
        return 1.3f;
      case Dynamic.FF:
        return 1.2f;
      case Dynamic.F:
        return 1.1f;
      case Dynamic.MF:
        return 1f;
      case Dynamic.MP:
        return 0.9f;
      case Dynamic.P:
        return 0.8f;
      case Dynamic.PP:
        return 0.7f;
      case Dynamic.PPP:
        return 0.6f;
      case Dynamic.None:
        return 1f;
      default:
        return 1f;
    }
  }

  /// <summary>
  /// A bend whose highest point is 0 yields no pitch bends, which also avoids dividing by zero
  /// below. Positions are divided by 60, so position 30 lies halfway through the note's time range.
  /// Values are scaled by the largest one, so with points 0, 50 and 100 the curve runs 0, 0.5 and 1
  /// of the full bend depth given in semitones.
  /// </summary>
  private static List<NotePlayer.PitchBend> CreateBendPitchBends(Bend bend, TimeRange range)
  {
    int maxBendValue = bend.GetMaxBendPointValue();
    if (maxBendValue == 0)
      return new List<NotePlayer.PitchBend>();
    return NotePlayer.CreatePitchBends((IList<float>) bend.Points.Select<BendPoint, float>((Func<BendPoint, float>) (point => (float) point.Position / 60f)).ToList<float>(), (IList<float>) bend.Points.Select<BendPoint, float>((Func<BendPoint, float>) (point => (float) point.Value / (float) maxBendValue)).ToList<float>(), GuitarProToMusicScoreConverter.ConvertGpBendValueToSemitones(maxBendValue), range);
  }
}
