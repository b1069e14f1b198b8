namespace ContentTest
{
	/// <summary>
	/// Gives the exercise the tool has loaded to play (MainController: ExerciseDataLoaded,
	/// LoadedExerciseData, SongData). Nothing in the tool reads it through this interface yet.
	/// </summary>
	public interface IExerciseDataProvider
	{
	}
}
