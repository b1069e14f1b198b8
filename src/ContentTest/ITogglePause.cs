namespace ContentTest
{
	/// <summary>
	/// Pauses or resumes the content's playback (PauseToggle).
	/// </summary>
	public interface ITogglePause
	{
		void TogglePause(bool showOverlay);
	}
}
