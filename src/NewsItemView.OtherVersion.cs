/*
 * List row showing a news model's upper-cased title, its description and an optional image;
 * clicking opens the model's MoreUrl through Application.OpenURL.
 */
using UnityEngine.UI;
using UnityEngine;

public class NewsItemView : PagedListRow<NewsModel>
{
    public Text Title;
    public RawImage Image;
    public Text Description;

    public string Url { get; set; }

    public override void Initialize(NewsModel model)
    {
        Title.text = model.Title.ToUpper();
        Description.text = model.Description;
        Url = model.MoreUrl;

        // A null Image hides the image object rather than showing an empty texture.
        if(model.Image == null)
        {
            Image.gameObject.SetActive(false);
        }
        else
        {
            Image.gameObject.SetActive(true);
            Image.texture = model.Image;
        }
    }

    public void OnClick()
    {
        Application.OpenURL(Url);
    }
}
