using System;
using System.Collections.Generic;

namespace Evaluation
{
    /// <summary>
    /// Fingers the events of a score with the native fingering estimator, in place. The capo fret and
    /// whether muted decorators are left out are kept with it.
    /// </summary>
    internal class NativeFingeringTransformation : IDisposable
    {
        private readonly FingeringEstimator _estimator;
        public readonly int CapoFret;
        public readonly bool OmitMutedDecorators;

        public NativeFingeringTransformation(Instrument instrument, int capoFret, bool omitMutedDecorators)
        {
            _estimator = new FingeringEstimator(instrument, InstrumentEx.GetStandardOpenStringNotes(instrument).Length, false);
            CapoFret = capoFret;
            OmitMutedDecorators = omitMutedDecorators;
        }

        public void Calculate(List<ExerciseEventBase> events)
        {
            _estimator.ExecuteFingeringSolver(events);
        }

        public void Dispose()
        {
            _estimator.Dispose();
        }
    }
}
