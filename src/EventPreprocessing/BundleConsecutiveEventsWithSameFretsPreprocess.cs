/*
 * Gives an unnamed event the name of the most recently remembered fretted event when both have
 * identical frets, so a repeated chord keeps its name. An event whose frets are all -1 passes
 * through and does not replace the remembered event.
 */
using System.Linq;

namespace EventPreprocessing
{
    class BundleConsecutiveEventsWithSameFretsPreprocess : BaseNoteEventPreprocessor
    {
        private ExerciseEventBase _latestWithChordName;

        public override ExerciseEventBase ProcessOne(ExerciseEventBase exerciseEvent)
        {
            if(_latestWithChordName != null 
                && string.IsNullOrEmpty(exerciseEvent.Name) && !string.IsNullOrEmpty(_latestWithChordName.Name)
                && exerciseEvent.frets.SequenceEqual(_latestWithChordName.frets))
            {
                exerciseEvent.Name = _latestWithChordName.Name;
            }
            if (exerciseEvent.frets.Any(f => f != -1))
            {
                _latestWithChordName = exerciseEvent;
            }
            return exerciseEvent;
        }
    }
}
