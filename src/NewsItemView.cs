/*
 * Displays one news item in a paged list and opens its link in the browser.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsItemView : PagedListRow<News> {
    public string Url { get; set; }

    public Text Title;
    public RawImage Image;
    public Text Description;

    public override void Initialize(News item) {
        // The title is shown in upper case.
        Title.text = item.Title.ToUpper();
        Description.text = item.Description;
        Url = item.MoreUrl;

        // With no downloaded texture, the image element is hidden.
        if (item.Image == null) {
            Image.gameObject.SetActive(false);
        } else {
            Image.gameObject.SetActive(true);
            Image.texture = item.Image;
        }
    }

    public void OnClick() {
        ApplicationManager.OpenURLInBrowser(Url);
    }
}
