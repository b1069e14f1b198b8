/*
 * For piano only, marks whether each note needs a hand-position change shown. Per hand, it
 * remembers the last pitch played by each of five fingers. A fingers entry of 4 or less means the
 * left hand, and the finger number comes from the note. If a finger has no stored pitch, the new
 * pitch is recorded, but if another finger already holds it, the hand resets and a change is
 * flagged. If a pitch is stored, a close enough pitch keeps the position. Otherwise the hand is
 * reset to this note alone and a change is flagged.
 */
using MusicScore;

namespace EventPreprocessing
{
  class PianoHandChangePreprocessor : GenericCommandPreprocessor<StandardHarmonyMusicScoreExerciseEvent>
  {
    private readonly Instrument instrument;
    private int?[] leftHandPitches = new int?[5];
    private int?[] rightHandPitches = new int?[5];

    public PianoHandChangePreprocessor(Instrument instrument)
    {
      this.instrument = instrument;
    }

    public override ExerciseEventBase ProcessOne(StandardHarmonyMusicScoreExerciseEvent eventBuilder)
    {
      if (eventBuilder.Notes.Count <= 0 
        || instrument != Instrument.Piano)
        return eventBuilder;
      for (int index = 0; index < eventBuilder.Notes.Count; ++index)
      {
        // The loop stops at the first note without a finger or fingers entry. Later notes stay
        // untouched, but state from earlier notes is kept.
        if (eventBuilder.fingers.Length <= index 
          || !eventBuilder.Notes[index].Finger.HasValue)
          return eventBuilder;
        // The finger indexes the five-slot arrays, so it must be 0 to 4.
        int finger = (int) eventBuilder.Notes[index].Finger.Value;
        int pitch = (int) eventBuilder.Notes[index].NotePitch.GetMidiPitch();
        bool isLeftHand = eventBuilder.fingers[index] <= 4;
        int?[] handPitches = isLeftHand ? leftHandPitches : rightHandPitches;
        int? previousPitch = handPitches[finger];
        eventBuilder.Notes[index].PianoHandInUsed = isLeftHand ? MusicScore.Note.PianoHand.Left : MusicScore.Note.PianoHand.Right;
        if (!previousPitch.HasValue)
        {
          bool pitchAlreadyUsed = System.Linq.Enumerable.Any(handPitches, storedPitch => storedPitch == pitch);
          if (pitchAlreadyUsed)
          {
            handPitches = new int?[5];
            if (isLeftHand)
              leftHandPitches = handPitches;
            else
              rightHandPitches = handPitches;
          }
          handPitches[finger] = pitch;
          eventBuilder.Notes[index].ShowNoteHandChange = pitchAlreadyUsed;
        }
        else
        {
          // In an odd octave (pitch/12 odd), a stored pitch within one semitone keeps the
          // position. In an even octave only an exact match does. Example: pitch 61 is octave 5,
          // so 60 to 62 match. Pitch 48 is octave 4, so only 48 matches.
          int lowerBound = pitch - 2;
          int upperBound = pitch + 2;
          int octave = pitch/12;
          bool isEvenOctave = octave%2 == 0;
          if (previousPitch.Value > lowerBound 
            && previousPitch.Value < upperBound 
            && !isEvenOctave)
          {
            eventBuilder.Notes[index].ShowNoteHandChange = false;
          }
          else if (previousPitch.Value == pitch && isEvenOctave)
          {
            eventBuilder.Notes[index].ShowNoteHandChange = false;
          }
          else
          {
            handPitches = new int?[5];
            handPitches[finger] = pitch;
            eventBuilder.Notes[index].ShowNoteHandChange = true;
            if (isLeftHand)
              leftHandPitches = handPitches;
            else
              rightHandPitches = handPitches;
          }
        }
      }
      return eventBuilder;
    }
  }
}
