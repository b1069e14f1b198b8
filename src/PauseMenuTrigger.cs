

/// <summary>
/// Singleton page that opens the pause menu alongside itself when no PauseMenuPage instance exists.
/// Show does nothing when ShouldShow is false. That happens for Chord_Quiz, Chord_Tap,
/// Chord_Hearing and Question_Quiz, and for Chord_Play in Practice or Once mode; every other game
/// type shows. Hide is a no-op before any instance exists.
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
        switch (MiniGameMain.gameType)
        {
            case MiniGame.Content.Chord_Quiz:
            case MiniGame.Content.Chord_Tap:
            case MiniGame.Content.Chord_Hearing:
            case MiniGame.Content.Question_Quiz:
            {
                return false;
            }
            case MiniGame.Content.Chord_Play:
            {
                return MiniGameMain.gameMode != MiniGame.GameMode.Practice && MiniGameMain.gameMode != MiniGame.GameMode.Once;
            }
            default:
            {
                return true;
            }
		}
    }
}
