/*
 * Holds the current main gameplay evaluator and active tuner as behavior subjects that start at
 * null. Owners push values through the public subjects, while interface callers receive only
 * observables that replay the latest value.
 */
using UniRx;
using Drasaren.WelEvaluator;

public class GameplayServices : IGameplayServices
{
	IObservable<Drasaren.WelEvaluator.WelEvaluator> IGameplayServices.MainGameplayEvaluator => MainGameplayEvaluator;

	IObservable<Tuner> IGameplayServices.ActiveTuner => ActiveTuner;

	public BehaviorSubject<Drasaren.WelEvaluator.WelEvaluator> MainGameplayEvaluator { get; private set; }

	public BehaviorSubject<Tuner> ActiveTuner { get; private set; }

	public GameplayServices()
	{
		MainGameplayEvaluator = new BehaviorSubject<Drasaren.WelEvaluator.WelEvaluator>(null);
		ActiveTuner = new BehaviorSubject<Tuner>(null);
	}
}
