/*
 * Supplies evaluator and tuner streams that never emit or complete, so subscribers never receive
 * either.
 */
using UniRx;
using Drasaren.WelEvaluator;

namespace ContentTest
{
	public class MockGameplayEvaluationAdapter : IGameplayServices
	{
		public IObservable<WelEvaluator> MainGameplayEvaluator => Observable.Never<WelEvaluator>();
		public IObservable<Tuner> ActiveTuner => Observable.Never<Tuner>();
	}
}
