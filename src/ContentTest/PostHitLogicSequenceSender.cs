namespace ContentTest
{
	/// <summary>
	/// The post-hit logic sequence sender of one loaded exercise: MainController binds one in each
	/// exercise's container and it goes with that container. Nothing in the tool asks anything of it.
	/// </summary>
	public class PostHitLogicSequenceSender
	{
	}
}
