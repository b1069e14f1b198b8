public class VideoTaskUIBase : TaskUI
{
	public UnityEngine.UI.Image Icon;

	public Fader Content;

	protected override void Populate(bool showLockedContent)
	{
		base.Populate(showLockedContent);
		Description.text = Task.Description;
		Content.Show();
		if (Icon != null)
		{
			// Locked tasks get a grey icon and unlocked ones white; the icon is optional, so the
			// null check lets prefabs omit it.
			UnityEngine.Color32 color = ((!Task.IsLocked) ? Colors.White : Colors.Grey6);
			ButtonAnimator.ChangeGraphicColor(Icon, color);
		}
	}

	/// <summary>
	/// The task plays through Task.Play (the paywall when it is due, else the task's video).
	/// </summary>
	protected override void Play()
	{
		Task.Play();
	}
}
