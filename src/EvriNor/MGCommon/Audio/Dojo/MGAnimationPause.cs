/*
 * Freezes and unfreezes a legacy Animation by toggling its enabled flag. Showing the pause menu
 * disables it, and the resume and restart button events re-enable it. Handlers are hooked in Awake
 * and unhooked in OnDestroy.
 */
using UnityEngine;


namespace EvriNor.MGCommon.Audio.Dojo
{
    /// <summary>
    /// Pauses/resumes legacy animation according to mini-game pause/resume events.
    /// </summary>
    public class MGAnimationPause : MonoBehaviour
    {
        /// <summary>
        /// May be left null; both handlers then do nothing.
        /// </summary>
        public Animation AnimationComponent;

        private void Awake()
        {
            PauseMenuPage.OnRestart_Pressed += HandleMiniGameResume;
            MiniGamePauseMenu.OnResume_Pressed += HandleMiniGameResume;
            MiniGameMain.OnShow_PauseMenu += HandleMiniGamePause;
        }

        private void OnDestroy()
        {
            // Unsubscribing from these static events keeps them from calling into a destroyed
            // component.
            PauseMenuPage.OnRestart_Pressed -= HandleMiniGameResume;
            MiniGamePauseMenu.OnResume_Pressed -= HandleMiniGameResume;
            MiniGameMain.OnShow_PauseMenu -= HandleMiniGamePause;
        }

        /// <summary>
        /// Resume animations.
        /// </summary>
        private void HandleMiniGameResume()
        {
            if (AnimationComponent != null)
            {
                AnimationComponent.enabled = true;
            }
        }

        /// <summary>
        /// Pause animations.
        /// </summary>
        private void HandleMiniGamePause()
        {
            if (AnimationComponent != null)
            {
                AnimationComponent.enabled = false;
            }
        }
    }
}
