/*
 * The end page shown after a minigame task. Show creates the singleton and opens it, then Populate
 * stores the task, sets the title and picks the content panel by the task's game type. It also
 * animates the top and bottom sections, and plays success sounds only for a completed task. Back
 * and Continue close the page and may then show the rate gate, while Replay closes it and asks the
 * task to replay, optionally at a given level.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinigameEndMenuPage : AnimatedMenuPage<MinigameEndMenuPage>
{
    public Text Title;
    public GameObject ReplayButton;
    public DirectionAnimator TopAnimator, BottomAnimator;
    public EarPuzzleEndContent EarPuzzleContent;
    public FindNoteEndContent FindNoteContent;

    private MinigameTask task;

    EndScreenSounds endScreenSounds = new EndScreenSounds();

    void OnDisable()
    {
        endScreenSounds.Reset();
    }

    public static void Show(MinigameTask task)
    {
        MinigameEndMenuPage.CreateInstance();
        MinigameEndMenuPage.Instance.ShowInstance(task);
    }

    public static void Hide()
    {
        // Hide does nothing when no instance exists.
        if (MinigameEndMenuPage.Instance == null)
        {
            return;
        }

        MinigameEndMenuPage.Instance.Close();
    }

    private void ShowInstance(MinigameTask task)
    {
        Open();
        Populate(task);
    }

    private void ShowMinigameContent()
    {
        // Any other game type initializes neither panel, and both Show calls below then hide both
        // panels.
        switch (task.GameData.GameType)
        {
            case MinigameType.Puzzle:
                EarPuzzleContent.Initialize(task);
                break;

            case MinigameType.FindNote:
                FindNoteContent.Initialize(task);
                break;
        }

        FindNoteContent.Show(task.GameData.GameType == MinigameType.FindNote);
        EarPuzzleContent.Show(task.GameData.GameType == MinigameType.Puzzle);
    }

    private void Populate(MinigameTask task)
    {
        this.task = task;
        Title.text = task.Title;

        ShowMinigameContent();

        BottomAnimator.gameObject.SetActive(true);
        TopAnimator.Show();
        BottomAnimator.Show();

        if (task.IsCompleted)
        {
            endScreenSounds.PlaySuccessSounds();
        }
    }

    private void CloseAndShowRateGate()
    {
        // Close runs before the rate gate check, so the gate opens only after this page has been
        // closed.
        Close();
        ShowRateGate();
    }

    private void ShowRateGate()
    {
        if (RateGate.ShouldBeShown())
        {
            SimpleMenuPage<RateGateMenu>.Show();
        }
    }

    public override void OnBackPressed()
    {
        CloseAndShowRateGate();
    }

    public void OnContinuePressed()
    {
        OnBackPressed();
    }

    private void OnReplayPressed()
    {
        Replay(null);
    }

    public void Replay(int? levelClicked = null)
    {
        Close();
        task.Replay(levelClicked);
    }

    protected override void Close()
    {
        this.StopAllCoroutines();
        base.Close();
    }
}
