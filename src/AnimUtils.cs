using UnityEngine;

/// <summary>
/// Starts and stops a legacy Animation's current clip (the mini-game pause menu's slide).
/// </summary>
public static class AnimUtils
{
    public static void startAnimation(Animation animation)
    {
        animation.Play();
    }

    public static void stopAnimation(Animation animation)
    {
        animation.Stop();
    }
}
