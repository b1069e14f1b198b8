using System;
using MusicRepresentations;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    //Class designed to convert an EvaluatorEvent to an array of sbyte values that represent the MIDI value for each fret
    public class PianoMIDIEvent
    {
        public int numNotes;
        public sbyte[] MIDIValues;
        public EventType eventType;

        public PianoMIDIEvent(EvaluatorEvent targetEvent, sbyte[] tuning)
        {
            //Initialize the size of the MIDIValues array as the maximum number of notes we can find in a chord
            MIDIValues = new sbyte[6];
            ConvertFromExerciseEvent(targetEvent, tuning);
        }

        public void ConvertFromExerciseEvent(EvaluatorEvent targetEvent, sbyte[] tuning)
        {
            IFrets frets = targetEvent.FretsAndActions;

            //Reset the number of notes found
            numNotes = 0;
            // More than six sounding strings would overflow the six-slot MIDIValues array.
            for (int i = 0; i < frets.Length; i++)
            {
                if (frets[i] != -1)
                {
                    // Each sounding string i adds its fret to tuning[i], so tuning needs at least
                    // frets.Length entries; e.g. fret 3 on a string tuned to 40 gives 43. Notes
                    // are packed in string order, so slot numbers no longer match string numbers.
                    MIDIValues[numNotes] = (sbyte)(frets[i] + tuning[i]);
                    numNotes++;
                }
            }
            //Fill the rest of the array with invalid values
            for (int j = numNotes; j < 6; j++)
            {
                MIDIValues[j] = -1;
            }
            //Set the event type based on the number of notes
            switch (numNotes)
            {
                case 0:
                    eventType = EventType.Empty;
                    break;
                case 1:
                    eventType = EventType.SingleNote;
                    break;
                default:
                    eventType = EventType.Chord;
                    break;
            }
        }

        //Retrieve the MIDI value of the single note in the event
        public sbyte GetSingleNoteMIDI()
        {
            // Returns -1 for empty events and chords as well, matching the unused-slot marker.
            if (eventType != EventType.SingleNote)
            {
                Debug.LogError("Error: Trying to retrieve a single note value from a PianoMIDIEvent which is not a single note.");
                return -1;
            }
            return MIDIValues[0];
        }

        /// <summary>
        /// Sets noteArray[MIDI - offset] to 1; with offset 21, MIDI 60 marks index 39. Notes
        /// outside the array are skipped silently.
        /// </summary>
        public void ConvertToNoteArray(int[] noteArray, int offset, bool keepCurrentValues = false)
        {
            // Passing true merges this event into keys already marked, for example by an earlier
            // event.
            if (!keepCurrentValues)
            {
                Array.Clear(noteArray, 0, noteArray.Length);
            }
            for (int i = 0; i < numNotes; i++)
            {
                int index = MIDIValues[i] - offset;
                if (index >= 0 && index < noteArray.Length)
                {
                    noteArray[index] = 1;
                }
            }
        }

        public enum EventType
        {
            Empty,
            SingleNote,
            Chord
        }
    }
}
