using UniRx;

namespace Drasaren.WelEvaluator
{
    /// <summary>Indicates that this object can bind itself to the exercise's event evaluation mechanism and dispatch events accordingly. Used for linking entities like Playables with our exercise evluation system</summary>
    public interface IExerciseEvaluationSource
    {
        /// <summary>
        /// Streams that playables subscribe to: event resets, changes in which event is being
        /// waited for, and per-event success with timing.
        /// </summary>
        IObservable<EvaluationResetArgs> EventsReset { get; }
        IObservable<AutoPauseArgs> WaitingForEventChanged { get; }
        IObservable<EventSuccessAndTiming> EventEvaluated { get; }
    }
}
