/// <summary>
/// Holds the scene names and asset paths used for test and build scenes, and picks the scene the
/// app starts from.
/// </summary>
public static class SceneNames
{
    #region Test Scenes
    public const string IntegrationTestsScene = "IntegrationInitTests";
    public const string IntegrationTestsScenePath = "Assets/PrivarenIntegrationTests/IntegrationInitTests.unity";
    public const string ParameterOptimizationScenePath = "Assets/SignalProcessingDevelopment/parameterOptimizationScene.unity";
    #endregion Test Scenes

    #region Build Scenes
    public const string MainMenuScene = "MainMenu";
    public const string BackgroundScene = "BackgroundScene";
    public const string VideoKeyingBackgroundScene = "VideoKeyingBackgroundScene";
    public const string TablatureMainGameplayScene = "Gameplay3DElements";

    /// <summary>
    /// Order matters here, because AppStartScenePath always returns the first entry. Reordering the
    /// array changes which scene the app starts in.
    /// </summary>
    public static readonly string[] BuildScenes =
    {
        "Assets/Menu/MainMenu.unity",
        "Assets/MainGameplay3D/BackgroundScene.unity",
        "Assets/MainGameplay3D/Gameplay3DElements.unity",
        "Assets/MainGameplay3D/VideoKeyingBackgroundScene.unity",
    };
    #endregion Build Scenes

    #region Useful Properties
    /// <summary>
    /// Resolves to the main menu scene path as long as it remains the first entry of BuildScenes.
    /// </summary>
    public static string AppStartScenePath { get { return BuildScenes[0]; } }
    #endregion Useful Properties
}
