/*
 * One star button in a rating row: its color can be set, and setting it selected plays a short
 * upward punch, while deselecting does nothing.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class RatingButton : MonoBehaviour
{
	private const float SelectTweenSpeed = 0.4f;

	[SerializeField]
	private Image image;

	public bool IsSelected
	{
		set
		{
			if (value)
			{
				this.TweenSelection();
			}
		}
	}

	public void SetColor(Color color)
	{
		ButtonAnimator.ChangeGraphicColor(this.image, color);
	}

	private void TweenSelection()
	{
		base.transform.DOPunchPosition(new Vector3(0f, 10f, 0f), 0.4f, 10, 0f, false);
	}
}
