/*
 * Fills a skill-test task panel with its description and fades its content in. The play button is
 * enabled only for "skilltest" tasks that are unlocked or in development mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillTestTaskUI : TaskUI
{
    public Image Icon;
    public Fader Content;

    protected override void Populate(bool alwaysRefresh)
    {
        base.Populate(alwaysRefresh);
        Description.text = Task.Description;

        Content.Show();

        bool isSkillTest = Task.Type == "skilltest";
        bool isPlayButtonEnabled = isSkillTest && (!Task.IsLocked || Options.DevelopmentMode);
        EnablePlayButton(isPlayButtonEnabled);
    
        // The icon is optional here; a locked task greys it.
        if (Icon != null) {
            Color32 color = Task.IsLocked ? Colors.Grey6 : Colors.White;
            ButtonAnimator.ChangeGraphicColor(Icon, color);
        }
    }
}
