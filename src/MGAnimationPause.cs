/*
 * Pauses and resumes a legacy Animation by toggling its enabled flag when static mini-game pause,
 * resume and restart events fire.
 */
using UnityEngine;

public class MGAnimationPause : MonoBehaviour
{
    public Animation AnimationComponent;

    private void Awake()
    {
        PauseMenuPage.OnRestart_Pressed += HandleMiniGameResume;
        MiniGamePauseMenu.OnResume_Pressed += HandleMiniGameResume;
        MiniGameMain.OnShow_PauseMenu += HandleMiniGamePause;
    }

    /// <summary>
    /// Unsubscribing here keeps the static events from calling back into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        PauseMenuPage.OnRestart_Pressed -= HandleMiniGameResume;
        MiniGamePauseMenu.OnResume_Pressed -= HandleMiniGameResume;
        MiniGameMain.OnShow_PauseMenu -= HandleMiniGamePause;
    }

    private void HandleMiniGameResume()
    {
        // If no Animation is assigned, events are ignored.
        if (AnimationComponent != null)
        {
            AnimationComponent.enabled = true;
        }
    }

    private void HandleMiniGamePause()
    {
        if (AnimationComponent != null)
        {
            AnimationComponent.enabled = false;
        }
    }
}
