/*
 * A single rating button that can be tinted and that gives a short upward shake when marked
 * selected.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RatingButton : MonoBehaviour
{
	const float SelectTweenSpeed = 0.4f;


	[SerializeField] Image image;


    /// <summary>
    /// Only true has an effect: it plays the shake, and false leaves the button as it is.
    /// </summary>
    public bool IsSelected { set { if (value) TweenSelection(); } }

    public void SetColor(Color color) { ButtonAnimator.ChangeGraphicColor(image, color); }

	void TweenSelection() { transform.DOPunchPosition(new Vector3(0, 10), SelectTweenSpeed, 10, 0); }
}
