using BridaNorUI.Navigation;
using BridaNorUI.UI.MenusAndOverlays.MenuPages;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventTrigger))]
public class PauseMiniGameTrigger : MonoBehaviour
{
    [SerializeField]
    private GameObject target;
    /// <summary>
    /// Static, so it is shared by every instance and cleared when any one is destroyed.
    /// </summary>
    public static bool MiniGameActive; // Indicates whether a mini game is currently active
    private float timer; // Timer for the pause action cooldown.
    private const float CooldownTime = 0.5f; // Cooldown time for the pause action.
    private IGameState gameState;
    void Awake()
    {
        // The target must implement IGameState; Awake fails otherwise.
        gameState = target.GetInterface<IGameState>();
        MiniGameActive = true;
    }

    public void OnPointerDown(BaseEventData _)
    {
        OnPauseActionTriggered();
    }

    public void OnPauseActionTriggered()
    { 
        // Presses within 0.5 s of the last toggle are ignored, so a double tap does not pause and
        // resume at once.
        if (Time.time < timer) return;
        timer = Time.time + CooldownTime;
        TogglePause();
    }

    private void TogglePause()
    {
        if (gameState.Playing)
        {
            gameState.Pause();
            // Collecting while paused avoids a collection pause during play.
            System.GC.Collect(); // Forcing the GC Collector to activate so that it avoids game unresponsiveness due to lag spikes created by the game performing the GC anyway
            PauseMenuPage.ShowForVoiceMiniGame(gameState);
        }
        else
        {
            PauseMenuPage.Hide();
            gameState.Play();
        }
        // The click sound plays on both pause and resume.
        SoundFXPlayer.Play(SoundFXPlayer.UIType.BUTTON_CLICK);
    }

    private void OnDestroy()
    {
        MiniGameActive = false;
    }
}
