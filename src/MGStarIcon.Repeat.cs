/*
 * Holds inspector references for a star icon, its fill image and its animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class MGStarIcon : MonoBehaviour
{
    public Image      StarIcon;
    public Image      StarIconFiller;
    public Animation  StarIconAnimator;
}
