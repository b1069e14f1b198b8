namespace EventPreprocessing
{
    /// <summary>
    /// For fretted instruments: a finger given in the score to strings on different frets of one event
    /// (one fretting hand cannot share a finger that way) is kept on the first string only; the others lose
    /// their finger (-1), so the chord check after this step fingers the event anew. Other instruments pass
    /// unchanged.
    /// </summary>
    internal class FretHandSharingFix : GenericCommandPreprocessor<StandardHarmonyMusicScoreExerciseEvent>
    {
        private readonly Instrument _instrument;

        public FretHandSharingFix(Instrument instrument)
        {
            _instrument = instrument;
        }

        public override ExerciseEventBase ProcessOne(StandardHarmonyMusicScoreExerciseEvent anEvt)
        {
            if (_instrument == Instrument.Piano || _instrument == Instrument.Voice || _instrument == Instrument.Drums)
                return anEvt;

            for (int s = 0; s < anEvt.frets.Length; s++)
            {
                if (anEvt.frets[s] <= 0 || anEvt.fingers[s] <= 0)
                    continue;
                for (int earlier = 0; earlier < s; earlier++)
                {
                    if (anEvt.frets[earlier] > 0 && anEvt.fingers[earlier] == anEvt.fingers[s] && anEvt.frets[earlier] != anEvt.frets[s])
                    {
                        anEvt.fingers[s] = -1;
                        break;
                    }
                }
            }
            return anEvt;
        }
    }
}
