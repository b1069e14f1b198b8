/*
 * Shows a page that announces the round number and the upper-cased skill name, creating the
 * instance on first use. Hide does nothing when no instance exists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GetReadyMenuPage : AnimatedMenuPage<GetReadyMenuPage>
{
    public Text RoundText;
    public Text SkillText;
    public static void Show(int round, string skill)
    {
        CreateInstance();
        Instance.ShowInstance(round, skill);
    }

    private void ShowInstance(int round, string skill)
    {
        RoundText.text = "Round " + round;
        SkillText.text = skill.ToUpper() + " SKILLS";
        Open();
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    /// <summary>
    /// Back presses are ignored while this page is open.
    /// </summary>
    public override void OnBackPressed()
    {

    }
}
