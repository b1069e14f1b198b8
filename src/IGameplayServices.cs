using UniRx;
using Drasaren.WelEvaluator;

/// <summary>
/// What gameplay publishes to the rest of the app: the evaluator of the exercise being played and the
/// tuner in use, each null while there is none.
/// </summary>
public interface IGameplayServices
{
    IObservable<Drasaren.WelEvaluator.WelEvaluator> MainGameplayEvaluator { get; }

    IObservable<Tuner> ActiveTuner { get; }
}
