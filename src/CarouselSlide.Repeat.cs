/*
 * Holds a slide's two text labels and fills them with a title and subtitle.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarouselSlide : MonoBehaviour
{
    public Text Title;
    public Text SubTitle;

    public void SetTexts(string title, string subtitle)
    {
        Title.text = title;
        SubTitle.text = subtitle;
    }
}
