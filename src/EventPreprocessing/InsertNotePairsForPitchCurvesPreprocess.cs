/*
 * For voice only, builds a pitch-curve funnel for the first note of each event and reshapes it
 * together with the previous note's funnel, using the semitone step between the two notes. The
 * previous note is kept across calls, so events must arrive in time order; an event without notes
 * clears it, so no joining happens across that event.
 */
using System.Collections.Generic;
using Drasaren.WelEvaluator;


namespace EventPreprocessing
{
    class InsertNotePairsForPitchCurvesPreprocess : GenericCommandPreprocessor<StandardHarmonyMusicScoreExerciseEvent>
    {
        readonly Instrument _instrument;
        MusicScore.Note prevNote;

        public InsertNotePairsForPitchCurvesPreprocess(Instrument instrument)
        {
            _instrument = instrument;
        }

        public override ExerciseEventBase ProcessOne(StandardHarmonyMusicScoreExerciseEvent evt)
        {
            if (_instrument != Instrument.Voice)
                return evt;

            if (evt.Notes.Count > 0)
            {
                var curNote = evt.Notes[0];
                var funnel = new List<FunnelPoint>();

                VoiceEvaluator.CalculatePitchCurveFunnelForNote(ref funnel, evt.time.Duration);

                var prevNoteFunnel = prevNote?.GetFunnel();
                if (prevNoteFunnel != null)
                {
                    // The step is the current pitch minus the previous one, e.g. 60 to 64 passes
                    // 4; the previous note's funnel is stored back after it is changed.
                    VoiceEvaluator.ModifyPitchCurveFunnelBetweenNotes(prevNoteFunnel, funnel, curNote.NotePitch.GetMidiPitch() - prevNote.NotePitch.GetMidiPitch());
                    prevNote.SetFunnel(prevNoteFunnel);
                }

                curNote.SetFunnel(funnel);
                prevNote = curNote;
            }
            else
            {
                prevNote = null;
            }

            return evt;
        }
    }
}
