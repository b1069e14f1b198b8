using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Task UI implementation used for visualizing minigames and actions. It includes
/// skill progress bar, minigame specific descriptions and visualization of best gained stars
/// for specific minigame.
/// </summary>
public class MiniGameTaskUI : TaskUI
{
    public TaskPartList PartList;
    public Image MinigameIcon;
    public GameObject ExtraGoldBadge;
    public Fader Content;
    public EarPuzzleDescription PuzzleDescription;

    public MinigameTask MiniGameTask {
        get { return Task as MinigameTask; }
    }

    protected override void Populate(bool alwaysRefresh)
    {
        base.Populate(alwaysRefresh);

        // MiniGameTask is null when Task is not a MinigameTask, and then the plain description is
        // shown.
        if (MiniGameTask != null && MiniGameTask.GameType == MinigameType.Puzzle) {
            Description.gameObject.SetActive(false);
            PuzzleDescription.gameObject.SetActive(true);
            PuzzleDescription.Initialize(Task.Description);
        } else {
            Description.gameObject.SetActive(true);
            Description.text = Task.Description;
            PuzzleDescription.gameObject.SetActive(false);
        }

        Content.Show();

        bool isMinigame = Task.Type == "minigame" || Task.Type == "action";
        // Play only works for "minigame" and "action" tasks. Locked tasks stay playable in
        // development mode.
        bool isPlayButtonEnabled = isMinigame && (!Task.IsLocked || PrivarenSettings.DevelopmentMode);
        bool hasStars = Task.Stars > 0;

        EnablePlayButton(isPlayButtonEnabled);
        // The icon and the part list are shown only one at a time: the icon without stars, the
        // part list with stars.
        MinigameIcon.gameObject.SetActive(!hasStars);

        Color32 color = Task.IsLocked ? Colors.Grey6 : Colors.White;
        ButtonAnimator.ChangeGraphicColor(MinigameIcon, color);

        PartList.gameObject.SetActive(hasStars);
        // Initialized even when hidden.
        PartList.Initialize(Task, Task.IsLocked, null, false);

        ExtraGoldBadge.SetActive(Task.HasGoldStars);
    }

    /// <summary>
    /// As the other task panels: the paywall when it is due, else the minigame task opens its game
    /// and an action task runs its script (Task.Play).
    /// </summary>
    protected override void Play()
    {
        if (HardPaywallMenuPage.ShouldBeShown())
        {
            HardPaywallMenuPage.Show();
            return;
        }

        // Task.Play opens the minigame of its type (or runs the action's script) and reports the start.
        if (MiniGameTask != null || Task is ActionTask)
        {
            Task.Play();
        }
    }
}
