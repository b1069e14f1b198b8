using GuitarBots;


/// <summary>
/// Tap target that opens the pause menu. Quiz-style mini-games never get one, and Chord_Play gets
/// one only outside Practice and Once modes.
/// </summary>
public class PauseMenuTrigger : MenuPage<PauseMenuTrigger>
{
    public PauseTriggerBackground PauseTriggerBackground;

    public static void Show()
    {
        if(!ShouldShow())
        {
            return;
        }

        CreateInstance();
        Instance.Open();
    }

    protected override void Open()
    {
        base.Open();

        // Opening the trigger also opens the pause menu if it does not exist yet.
        if (PauseMenuPage.Instance == null)
        {
            PauseMenuPage.Show();
        }
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }
        Instance.Close();
    }

    private static bool ShouldShow()
    {
        switch (MiniGameMain.MiniGameType)
        {
            case MiniGameType.Chord_Quiz:
            case MiniGameType.Chord_Tap:
            case MiniGameType.Chord_Hearing:
            case MiniGameType.Question_Quiz:
            {
                return false;
            }
            case MiniGameType.Chord_Play:
            {
                return MiniGameMain.MiniGameMode != MiniGameMode.Practice && MiniGameMain.MiniGameMode != MiniGameMode.Once;
            }
            default:
            {
                return true;
            }
		}
    }
}
