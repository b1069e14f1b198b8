/*
 * Controls a fade overlay made of a gradient image and a cover-up image. Its setters give both
 * images one color and set the element's pivot, height and the gradient's width.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaffNotesFadeout : MonoBehaviour
{
	[SerializeField] private Image gradient;
	[SerializeField] private Image coverUp;

	/// <summary>
	/// Write-only, and both images always receive the same color.
	/// </summary>
	public Color Color
	{
		set
		{
			gradient.color = value;
			coverUp.color = value;
		}
	}

	public Vector2 Pivot
	{
		get { return RectTransform.pivot; }
		set { RectTransform.pivot = value; }
	}

	public RectTransform RectTransform => (RectTransform)transform;
	
	public float Height
	{
		set { RectTransform.SetSizeDeltaY(value); }
	}

	public float GradientWidth
	{
		set
		{
			gradient.rectTransform.SetSizeDeltaX(value);
		}
	}
}
