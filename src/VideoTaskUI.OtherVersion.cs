/*
 * Video task entry: adds description, icon tint and play availability on top of the base populate,
 * allowing play only for tutorial videos that are unlocked or in development mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoTaskUI : TaskUI
{
	public Image Icon;

	public Fader Content;

	protected override void Populate(bool playAnimation)
	{
		base.Populate(playAnimation);
		Description.text = Task.Description;
		Content.Show();
		bool bEnable = Task.Type == "tutorial_video" && (!Task.IsLocked || PrivarenSettings.DevelopmentMode);
		EnablePlayButton(bEnable);
		if (!(Icon == null))
		{
			Color32 changedColor = (Task.IsLocked ? Colors.Grey6 : Colors.White);
			ButtonAnimator.ChangeGraphicColor(Icon, changedColor);
		}
	}
}
