/*
 * One star of the rating filter. It shows either its filled or its empty image, and the filled
 * image takes the selection color.
 */
using UnityEngine;
using UnityEngine.UI;

public class RatingFilterButton : MonoBehaviour {

	[SerializeField] private Image filledImage;
	[SerializeField] private Image emptyImage;

	public void SetColor(Color selectionColor) {
		filledImage.ChangeGraphicColor(selectionColor);
	}

	public void SetAsSelected(bool isSelected) {
		filledImage.gameObject.SetActive(isSelected);
		emptyImage.gameObject.SetActive(!isSelected);
	}
}
