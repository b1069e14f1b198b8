/// <summary>
/// The score ticker of the voice's 3D gameplay scene: one for the scene, made as the scene installs
/// (VoiceSceneInstaller binds it NonLazy) and gone with the scene's container. Nothing in the scene asks anything of it.
/// </summary>
public class ScoreTickerManager
{
}
