/// <summary>
/// These are scene names and paths. Each name constant matches a file name in BuildScenes.
/// </summary>
public static class SceneVariables
{
	//This is the scene used for optimizing different muting curves.
	public const string ParameterOptimizationScenePath = "Assets/SignalProcessingDevelopment/parameterOptimizationScene.unity";

	//This is the scene where the whole runtime of the application starts.
	public static string AppStartScenePath
	{
		// The start scene is whatever comes first in BuildScenes, so reordering the array changes
		// where the app starts. An empty array would throw here.
		get { return BuildScenes[0]; }
	}

	//This is the scene where the whole runtime of the application starts.
	public const string MainMenuScene = "MainMenu";

	//Background scene
	public const string BackgroundScene = "BackgroundScene";

	//Video key scene
	public const string VideoKeyingBackgroundScene = "VideoKeyingBackgroundScene";

	//This scene can only be loaded additively (on top of the backgroundscene)
	public const string TablatureMainGameplayScene = "Gameplay3DElements";

	//This scene can only be loaded additively (on top of the backgroundscene and on top of the video keyng scene)
	public const string VoiceMainGameplayScene = "Gameplay3DVoice";

	//To enable us to easily taking this script with us to another project, we will keep the paths in this array
	public static readonly string[] BuildScenes = new[]
	{
		"Assets/Menu/MainMenu.unity",
		"Assets/MainGameplay3D/BackgroundScene.unity",
		"Assets/MainGameplay3D/Gameplay3DElements.unity",
		"Assets/MainGameplay3D/Gameplay3DVoice.unity",
		"Assets/MainGameplay3D/VideoKeyingBackgroundScene.unity"
	};
}
