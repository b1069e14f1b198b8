/*
 * A slide view that writes its title and subtitle into two UI text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarouselSlide : MonoBehaviour
{
    public Text Title;
    public Text SubTitle;

    public void SetTexts(string title, string subTitle)
    {
        Title.text = title;
        SubTitle.text = subTitle;
    }
}
