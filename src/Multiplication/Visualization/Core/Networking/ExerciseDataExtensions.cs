/*
 * Adds an extension that turns a provider into a stream of exercise data, starting with whatever
 * it has already loaded.
 */
using Multiplication.Visualization.Core.Contents;
using Multiplication.Visualization.Core.Infrastructure;
using UniRx;

namespace Multiplication.Visualization.Core.Networking
{
	public static class ExerciseDataExtensions
	{
		public static UniRx.IObservable<ExerciseData> LoadedExerciseDataStream(this ExerciseDataProvider provider)
		{
			// StartWith emits the current LoadedExerciseData first so late subscribers still get
			// it, and Where drops any null values.
			return provider.ExerciseDataLoaded.StartWith(provider.LoadedExerciseData).Where(IsNotNull);
		}

		private static bool IsNotNull(ExerciseData exerciseData)
		{
			return exerciseData != null;
		}
	}
}
