/*
 * Reports practice mode as always on, emitting true once to each subscriber before completing.
 */
using UniRx;
using Zenject;

namespace ContentTest
{
	public class MockTrainingProfile : IUserPracticeModeAdapter
	{
		public bool InPracticeMode => true;
		public IObservable<bool> PracticeModeEnabled => Observable.Return(InPracticeMode);
	}

}
