/*
 * Switches a sprite between a paused and a playing name whenever the gameplay playback state
 * changes. At Start it applies the current state if the controller already exists, and it
 * unsubscribes on destroy.
 */
using UnityEngine;

public class MGPMStatusSpriteChanger : MonoBehaviour
{
    public UISprite sprite;
    public string onPausedSpriteName;
    public string onPlayingSpriteName;

    private void Start()
    {
        MainGameplayController.OnPlayStatusChanged += HandleOnPlayStatusChanged;
        if (MainGameplayController.Instance != null)
        {
            HandleOnPlayStatusChanged(MainGameplayController.Instance.PlaybackState);
        }
    }
    
    private void OnDestroy()
    {
        MainGameplayController.OnPlayStatusChanged -= HandleOnPlayStatusChanged;
    }

    private void HandleOnPlayStatusChanged(PlaybackState status)
    {
        // Every state other than Paused shows the playing sprite.
        sprite.spriteName = status == PlaybackState.Paused ? onPausedSpriteName : onPlayingSpriteName;
    }
}
