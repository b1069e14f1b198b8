/*
 * Write-only setters for a top-bar button: one shows or hides its highlight object, one tints that
 * highlight's Image, and one tints the icon graphic.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorTopBarButton : MonoBehaviour
{
#pragma warning disable 0649
	[SerializeField]
	private GameObject highlight = null;
	[SerializeField]
	private Graphic icon = null;
#pragma warning restore 0649

	public bool IsHighlighted
	{
		set
		{
			highlight.SetActive(value);
		}
	}

	public Color Color
	{
		set
		{
			var highlightImage = highlight.GetComponent<Image>();
			highlightImage.color = value;
		}
	}

	public Color IconColor
	{
		set
		{
			icon.color = value;
		}
	}
}
