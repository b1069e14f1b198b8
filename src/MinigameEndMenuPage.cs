/*
 * Runs the shared end-of-minigame screen. Show creates and opens the page, then Populate stores
 * the task, sets the title, plays the top and bottom animations, and replaces any earlier content
 * panel with the one matching the task's game type. The stored task lets Replay close the page and
 * hand a level back to it. Back and continue close the page and may show the rate gate, and
 * success sounds play for completed tasks.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinigameEndMenuPage : AnimatedMenuPage<MinigameEndMenuPage>
{
    public Text Title;
    public GameObject ReplayButton;
    public DirectionAnimator TopAnimator;
    public DirectionAnimator BottomAnimator;

    public EarPuzzleEndContent EarPuzzleEndContentPrefab;
    public FindNoteEndContent FindNoteEndContentPrefab;
    public ChaseVoiceNoteEndContent ChaseVoiceNoteEndContentPrefab;
    public ShieldVoiceTrainerEndContent ShieldVoiceTrainerEndContentPrefab;
    public DeliveryVoiceTrainerEndContent DeliveryVoiceTrainerEndContentPrefab;
    public BreakOutEndContent BreakOutEndContentPrefab;

    private GameObject contentMenuGameObject;
    private MinigameTask task;
    /// <summary>
    /// This object lives as long as the page and is reset in OnDisable rather than created anew for
    /// each show.
    /// </summary>
    private EndScreenSounds endScreenSounds = new EndScreenSounds();

    private void OnDisable()
    {
        endScreenSounds.Reset();
    }

    public static void Show(MinigameTask task)
    {
        // The instance must exist before ShowInstance is called on it.
        CreateInstance(null);
        Instance.ShowInstance(task);
    }

    private void ShowInstance(MinigameTask task)
    {
        Open();
        Populate(task);
    }

    private void Populate(MinigameTask task)
    {
        this.task = task;

        Title.text = task.Title;

        BottomAnimator.gameObject.SetActive(true);
        TopAnimator.Show();
        BottomAnimator.Show();

        // Only one content panel sits under Content at a time, so the panel from an earlier show
        // is destroyed before a new one is added.
        if (contentMenuGameObject != null)
        {
            Destroy(contentMenuGameObject);
        }

        GameObject contentMenu = null;

        RectTransform contentParent = Content.GetComponent<RectTransform>();
        switch (task.GameType)
        {
            case MinigameType.Puzzle:
                // The ear-puzzle and find-note panels read their data from their own menu pages,
                // so they need only the task.
                var earPuzzleEndContent = contentParent.InstantiateUGUI<EarPuzzleEndContent>(EarPuzzleEndContentPrefab, false);
                earPuzzleEndContent.Initialize(task);
                contentMenu = earPuzzleEndContent.gameObject;
                break;
            case MinigameType.FindNote:
                var findNoteEndContent = contentParent.InstantiateUGUI<FindNoteEndContent>(FindNoteEndContentPrefab, false);
                findNoteEndContent.Initialize(task);
                contentMenu = findNoteEndContent.gameObject;
                break;
            case MinigameType.ChaseVoiceNote:
                var chaseVoiceNoteEndContent = contentParent.InstantiateUGUI<ChaseVoiceNoteEndContent>(ChaseVoiceNoteEndContentPrefab, false);
                contentMenu = chaseVoiceNoteEndContent.gameObject;
                break;
            case MinigameType.ShieldVoiceTrainer:
                var shieldVoiceTrainerEndContent = contentParent.InstantiateUGUI<ShieldVoiceTrainerEndContent>(ShieldVoiceTrainerEndContentPrefab, false);
                contentMenu = shieldVoiceTrainerEndContent.gameObject;
                break;
            case MinigameType.DeliveryVoiceTrainer:
                var deliveryVoiceTrainerEndContent = contentParent.InstantiateUGUI<DeliveryVoiceTrainerEndContent>(DeliveryVoiceTrainerEndContentPrefab, false);
                contentMenu = deliveryVoiceTrainerEndContent.gameObject;
                break;
            case MinigameType.VoiceBreakOut:
                var breakOutEndContent = contentParent.InstantiateUGUI<BreakOutEndContent>(BreakOutEndContentPrefab, false);
                contentMenu = breakOutEndContent.gameObject;
                break;
            // An unknown type leaves contentMenu null, so no panel is tracked and nothing is
            // destroyed on the next show.
            default:
                YLog.UnityLogger(YLog.Level.Warning, "There is no end screen content for minigame type");
                break;
        }

        contentMenuGameObject = contentMenu;

        if (task.IsCompleted)
        {
            endScreenSounds.PlaySuccessSounds();
        }
    }

    private void CloseAndShowRateGate()
    {
        // The page closes before the rate gate check, which opens the rate menu only when
        // RateGate.ShouldBeShown allows it.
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
        // Continue and back take the same path: close, then possibly show the rate gate.
        OnBackPressed();
    }

    private void OnReplayPressed()
    {
        Replay();
    }

    /// <summary>
    /// A null level passes straight to the task's Replay, while EarPuzzleEndContent passes the
    /// level that was clicked.
    /// </summary>
    public void Replay(int? level = null)
    {
        Close();
        task.Replay(level);
    }

    protected override void Close()
    {
        StopAllCoroutines();
        base.Close();
    }
}
