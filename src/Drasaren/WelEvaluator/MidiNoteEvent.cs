using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    
/*
 * \brief internal to Continuous mic-midi evaluator, events preended in
 * queue on input, used (and profobably removed from queue, but not necessarily)
 * by expected events fetcher that should be called right afterwards.
 */
internal struct MidiNoteEvent
{
    public TimeSpan TimeStamp;
    public byte MidiNote;
    public byte Velocity;

    // this is one-to-one match with a song exercise and cannot be null
    public EvaluatorEvent Event;

    // check arg validity in Continuous evaluator NoteStack.TakeMatching() 
    // before touching this
    public int numTimesUsedInWaitForNoteMode;

    public MidiNoteEvent(
        TimeSpan timeStamp, 
        byte midiNote, 
        byte velocity, 
        EvaluatorEvent eventWithoutPlayedData)
    {
        TimeStamp = timeStamp;
        MidiNote = midiNote;
        Velocity = velocity;
        Event = eventWithoutPlayedData;

        numTimesUsedInWaitForNoteMode = 0;
    }

    /// <summary>
    /// The struct is a value type, so the increment affects this copy. Callers must store the
    /// returned value for the count to persist.
    /// </summary>
    public MidiNoteEvent MarkUsedByWaitForNoteMode()
    {
        ++numTimesUsedInWaitForNoteMode;
        return this;
    }
}
}
