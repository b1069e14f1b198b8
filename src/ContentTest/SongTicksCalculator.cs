namespace ContentTest
{
	/// <summary>
	/// The song ticks of one loaded exercise: MainController makes one in each exercise's container
	/// (bound NonLazy) and it goes with that container. Nothing in the tool asks anything of it.
	/// </summary>
	public class SongTicksCalculator
	{
	}
}
