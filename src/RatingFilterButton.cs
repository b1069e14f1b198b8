/*
 * One star in the rating filter, shown either filled in a given colour or empty.
 */
using UnityEngine;
using UnityEngine.UI;


public class RatingFilterButton : MonoBehaviour
{
    [SerializeField]
    private Image filledImage;

    [SerializeField]
    private Image emptyImage;

    public void SetColor(Color color)
    {
        ButtonAnimator.ChangeGraphicColor(filledImage, color);
    }

    public void SetAsSelected(bool selected)
    {
        filledImage.gameObject.SetActive(selected);
        emptyImage.gameObject.SetActive(!selected);
    }
}
