/*
 * Fills a skill test task card with its description and tints the optional icon grey when the task
 * is locked, white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class SkillTestTaskUIBase : TaskUI
{
    public Image Icon;
    public Fader Content;

    protected override void Populate(bool force)
    {
        base.Populate(force);
        Description.text = Task.Description;

        Content.Show();

        if (Icon != null)
        {
            Color32 color = Task.IsLocked ? Colors.Grey6 : Colors.White;
            ButtonAnimator.ChangeGraphicColor(Icon, color);
        }
    }
}
