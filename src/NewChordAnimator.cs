using UnityEngine;

/// <summary>
/// The "new chord" intro of a mini-game's present screen: rewound to its first frame, then played
/// when a new chord, sheet or lick is shown.
/// </summary>
public class NewChordAnimator : MonoBehaviour
{
    public Animation AppearAnimation;

    public void SetAnimationToBeginning()
    {
        // Stopping an animation also rewinds it to its start.
        if (AppearAnimation != null)
            AppearAnimation.Stop();
    }

    public void PlayAppear()
    {
        if (AppearAnimation != null)
            AppearAnimation.Play();
    }
}
