/*
 * An evaluator event that carries only an event type: it wraps a new ExerciseEventNonFrets with
 * just its type set, passes null to the base constructor, and answers both FretsAndActions and
 * Type from that wrapped object.
 */
namespace Drasaren.WelEvaluator
{
    class TypeOnlyEvaluatorEvent : EvaluatorEventBase
    {
        internal readonly ExerciseEventBase eventData;
        
        internal TypeOnlyEvaluatorEvent(ExerciseEventType type) : base(null)
        {
            eventData = new ExerciseEventNonFrets {
                        type = type, };
        }

        public override IFretsAndActions FretsAndActions
        {
            get
            {
                return eventData;
            }
        }

        public override ExerciseEventType Type
        {
            get
            {
                return eventData.type;
            }
        }
    }
}
