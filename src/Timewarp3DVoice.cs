/// <summary>
/// The time warp of the voice's 3D gameplay scene: one for the scene, bound by its installer (VoiceSceneInstaller)
/// for the scene's parts to share. Nothing in the scene asks for it, so the container never makes it.
/// </summary>
public class Timewarp3DVoice
{
}
