/*
 * A history list row that shows how long ago a weekly challenge ended and loads its wide banner on
 * demand. Initialize and Clear only mark the row as needing a refresh. The list view calls Refresh
 * while the row is on screen, which starts the download, and calls Clear when the row scrolls
 * away, which drops the image back to the placeholder.
 */
using UniRx;
using UnityEngine.UI;
using UnityEngine;
using System;


public class ChallengeHistoryListRow : PagedListRow<WeeklyChallenge>
{
    public WeeklyChallenge WeeklyChallengeData { get; private set; }

    public RawImage Image;
    public Text TimeText;
    
    public RectTransform RectTransform
    {
        get
        {
            if (rectTransform == null)
            {
                rectTransform = this.GetComponent<RectTransform>();
            }

            return rectTransform;
        }
    }

    public bool NeedsRefresh { get; private set; }

    private Texture placeholderImage;

    private RectTransform rectTransform;

    void Awake()
    {
        // The texture assigned in the editor is kept as the placeholder shown before and after a
        // banner.
        placeholderImage = Image.texture;

        Screen.ResolutionChanged.WhileEnabled(this).Subscribe(resolution => {
            RawImageSizing.ApplySizingConstraints(Image, RectTransform);
        }).AddTo(this);
    }

    public override void Initialize(WeeklyChallenge challenge)
    {
        WeeklyChallengeData = challenge;
        Populate();
    }

    void Populate()
    {
        // Weeks since End: an end 10 days ago gives 1.43, shown as "2 weeks ago", and 3 days ago
        // gives 0.43, shown as "1 week ago". An end still in the future goes negative and shows
        // "This week".
        var elapsed = (float)(DateTime.UtcNow - WeeklyChallengeData.End).TotalDays / 7f;
        if (elapsed < 0)
        {
            TimeText.text = "This week";
        }
        else if (elapsed < 1)
        {
            TimeText.text = "1 week ago";
        }
        else
        {
            TimeText.text = ((int)elapsed + 1) + " weeks ago";
        }

        NeedsRefresh = true;
    }

    public void Refresh()
    {
        if (NeedsRefresh)
        {
            GetBanner();
            NeedsRefresh = false;
        }
        else
        {
            // Rows that already have a banner only reapply sizing.
            RawImageSizing.ApplySizingConstraints(Image, RectTransform);
        }
    }

    public void Clear()
    {
        WeeklyChallengeData.ClearImage();
        Image.texture = placeholderImage;
        NeedsRefresh = true;
    }

    void GetBanner()
    {
        Image.texture = placeholderImage;

        WeeklyChallengeData.DownloadBannerWide(banner =>
        {
            if (this == null)
            {
                return;
            }

            // If the row was cleared or re-initialized before the download finished, NeedsRefresh
            // is true again and the image is cleared rather than shown.
            if (NeedsRefresh == false)
            {
                Image.texture = banner ?? placeholderImage;
                RawImageSizing.ApplySizingConstraints(Image, RectTransform);
            }
            else
            {
                Clear();
            }
        });
    }

    public void OnClicked()
    {
        PreviousChallengeMenuPage.Show(WeeklyChallengeData);
    }
}
