/*
 * Implements IGameController with two BehaviorSubjects that start at null; callers push an
 * evaluator or tuner with OnNext, and the interface properties expose them only as observables.
 */
using UniRx;
using Drasaren.WelEvaluator;

public class MockGameController : IGameController
{
    public MockGameController()
    {
        MainGameplayEvaluator = new BehaviorSubject<WelEvaluator>(null);
        ActiveTuner = new BehaviorSubject<TunerController>(null);
    }
    
	public BehaviorSubject<WelEvaluator> MainGameplayEvaluator { get; private set; }
    IObservable<WelEvaluator> IGameController.MainGameplayEvaluator { get { return MainGameplayEvaluator; } }
    
	public BehaviorSubject<TunerController> ActiveTuner { get; private set; }
    IObservable<TunerController> IGameController.ActiveTuner { get { return ActiveTuner; } }
}
