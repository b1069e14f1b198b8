/*
 * Fills a minigame task card. After the base population it shows the content and swaps the text
 * description for a puzzle description when the game type is Puzzle. It then shows either the
 * minigame icon or the part list, depending on the star count. Refresh re-initializes only the
 * part list.
 */
using Privaren.Models;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MinigameTaskUIBase : TaskUI
{
    public TaskPartList PartList;
    public Image MinigameIcon;
    public GameObject ExtraGoldBadge;
    public Fader Content;
    public EarPuzzleDescription PuzzleDescription;

    public MinigameTask MiniGameTask
    {
        get
        {
            return Task as MinigameTask;
        }
    }

    protected override void Populate(bool force)
    {
        base.Populate(force);
        Content.Show();

        if (MiniGameTask != null &&
            MiniGameTask.GameType == MinigameType.Puzzle)
        {
            Description.gameObject.SetActive(false);
            PuzzleDescription.gameObject.SetActive(true);
            PuzzleDescription.Initialize(Task.Description);
        }
        else
        {
            Description.gameObject.SetActive(true);
            Description.text = Task.Description;
            PuzzleDescription.gameObject.SetActive(false);
        }

        // Stars of 0 or less show the icon and hide the part list, while Stars 3 does the reverse.
        bool showIcon = Task.Stars <= 0;
        MinigameIcon.gameObject.SetActive(showIcon);
        Color32 color = Task.IsLocked ? Colors.Grey6 : Colors.White;
        ButtonAnimator.ChangeGraphicColor(MinigameIcon, color);

        PartList.gameObject.SetActive(!showIcon);
        PartList.Initialize(Task, Task.IsLocked, null, false);

        ExtraGoldBadge.SetActive(!DailyLesson.IsStageRunning && Task.HasGoldStars);

        if (!showIcon)
        {
            // Moving the badge to the end of its parent draws it over the visible part list.
            ExtraGoldBadge.transform.SetAsLastSibling();
        }
    }

    public virtual void Refresh(bool force)
    {
        PartList.Initialize(Task, Task.IsLocked, null, false);
    }

    /// <summary>
    /// The minigame task opens its game through Task.Play (the paywall when it is due).
    /// </summary>
    protected override void Play()
    {
        Task.Play();
    }
}
