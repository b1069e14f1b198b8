/*
 * Defines the content-test scene name, its asset path built from that name, and a one-entry build
 * scene list.
 */
namespace ContentTest
{
	public class ContentTestScenes
	{
		public static readonly string ContentTestSceneName = "ContentTestScene";
		public static readonly string ContentTestScenePath = $"Assets/ContentTest/{ContentTestSceneName}.unity";

		public static readonly string[] BuildScenes = new[] { ContentTestScenePath };
	}
}
