using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used for both the Flashcard star icons, and the star displayed in the menu page.
/// </summary>
public class MGStarIcon : MonoBehaviour
{
    /// <summary>
    /// These are references only, assigned in the inspector; there is no behaviour of its own.
    /// </summary>
    public Image StarIcon;
    public Image StarIconFiller;
    public Animation StarIconAnimator;
}
