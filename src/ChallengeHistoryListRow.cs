/*
 * One row in the paged list of past weekly challenges, showing how long ago the challenge ended
 * and loading its banner lazily. Initialize fills the text and marks the row as needing a refresh.
 * While the row is visible, the owning list calls Refresh, which starts one banner download. When
 * it is off-screen, the list calls Clear, which releases the banner and restores the placeholder.
 * The placeholder is whatever texture the RawImage held at Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeHistoryListRow : PagedListRow<WeeklyChallenge>
{
    private Texture placeholderImage;

    private RectTransform rectTransform;

    public WeeklyChallenge WeeklyChallengeData { get; private set; }

    public RectTransform RectTransform
    {
        get
        {
            if ((UnityEngine.Object)(object)rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            return rectTransform;
        }
    }

    public bool NeedsRefresh { get; private set; }

    public RawImage Image;

    public Text TimeText;

    private void Awake()
    {
        placeholderImage = Image.texture;
    }

    public override void Initialize(WeeklyChallenge item)
    {
        WeeklyChallengeData = item;
        Populate();
    }

    private void Populate()
    {
        // Example: a challenge that ended 10 days ago gives 1.43 weeks, so (int)1.43 + 1 shows "2
        // weeks ago". An end date still in the future is negative and shows "This week".
        float weeksSinceEnd = (float)(DateTime.UtcNow - WeeklyChallengeData.End).TotalDays / 7f;
        if (weeksSinceEnd < 0f)
        {
            TimeText.text = "This week";
        }
        else if (weeksSinceEnd < 1f)
        {
            TimeText.text = "1 week ago";
        }
        else
        {
            TimeText.text = (int)weeksSinceEnd + 1 + " weeks ago";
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
    }

    public void Clear()
    {
        WeeklyChallengeData.ClearBanner();
        Image.texture = placeholderImage;
        NeedsRefresh = true;
    }

    private void GetBanner()
    {
        Image.texture = placeholderImage;
        WeeklyChallengeData.GetBannerImage(delegate(Texture2D image)
        {
            // If Clear ran while the download was pending, NeedsRefresh is true again. The
            // arriving texture is then dropped through Clear instead of shown. A null image falls
            // back to the placeholder.
            if (!((UnityEngine.Object)(object)this == null))
            {
                if (!NeedsRefresh)
                {
                    Image.texture = (Texture)(((object)image) ?? ((object)placeholderImage));
                }
                else
                {
                    Clear();
                }
            }
        });
    }

    public void OnClicked()
    {
        PreviousChallengeMenuPage.Show(WeeklyChallengeData);
    }
}
