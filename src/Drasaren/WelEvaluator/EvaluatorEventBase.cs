namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// What every evaluated event offers the evaluators: the exercise event it stands for (null for
    /// events built from a type alone, see TypeOnlyEvaluatorEvent), its frets and actions, and its
    /// type.
    /// </summary>
    public abstract class EvaluatorEventBase
    {
        public readonly ExerciseEvent Event;

        protected EvaluatorEventBase(ExerciseEvent exerciseEvent)
        {
            Event = exerciseEvent;
        }

        public abstract IFretsAndActions FretsAndActions { get; }

        public abstract ExerciseEventType Type { get; }
    }
}
