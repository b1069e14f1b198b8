/*
 * Turns pointer-downs on the background into pause toggles and ignores presses within 0.5 seconds
 * of the last accepted one. The static TogglePause sends the toggle to the active mini-game or,
 * failing that, the main gameplay controller, then plays a click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PauseTriggerBackground : MonoBehaviour, IPointerDownHandler
{
    private float timer = 0;
    private const float CooldownTime = 0.5f;

    public void OnPointerDown(PointerEventData eventData)
    {
        OnBackgroundPressed();
    }

    public void OnBackgroundPressed()
    {
        if(Time.time < timer)
        {
            return;
        }
        timer = Time.time + CooldownTime;

        TogglePause();
    }

    public static void TogglePause()
    {
        if (MiniGameMain.Instance != null)
        {
            MiniGameMain.Instance.PausePressed();
        }
        else
        {
            MainGameplayController.Instance.TogglePause();
        }

        MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK, 1f);
    }
}
