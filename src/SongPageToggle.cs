/*
 * Runs a two-state switch between the Home and MySongs song pages, keeping the chosen page in
 * currentPage. OnToggle and Reset change that state, UpdateButton refreshes both labels and slides
 * the selected graphic with a DOTween anchor tween, and UpdateSongPage asks SongMenuPage to show
 * the page. UpdateButton reads the two target positions that Start computes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SongPageToggle : UnityEngine.MonoBehaviour
{
    const float ToggleSpeed = 0.20f;
    const float SelectedGraphicOffset = 20.0f;

    [UnityEngine.SerializeField] UnityEngine.UI.Button button;
    [UnityEngine.SerializeField] UnityEngine.UI.Text unselectedButtonText;
    [UnityEngine.SerializeField] UnityEngine.UI.Text selectedButtonText;
    [UnityEngine.SerializeField] UnityEngine.UI.Image unselectedGraphic;
    [UnityEngine.SerializeField] UnityEngine.UI.Image selectedGraphic;

    private UnityEngine.Vector2 leftButtonPosition;
    private UnityEngine.Vector2 rightButtonPosition;

    private SongPageType currentPage = SongPageType.Home;

    private void Start()
    {
        leftButtonPosition = new UnityEngine.Vector2(SelectedGraphicOffset, 0);
        // The right-hand target's x is the selected graphic's own size delta, as returned by
        // UIRectTransformUtility.
        rightButtonPosition = new UnityEngine.Vector2(UIRectTransformUtility.GetSizeDeltaX(selectedGraphic.GetComponent<RectTransform>()), 0);

        UpdateButton();
    }

    public void Reset(SongPageType page)
    {
        if (page != currentPage)
        {
            currentPage = page;
            UpdateButton();

            // Show is only called when SongMenuPage is not already on this page.
            if (SongMenuPage.CurrentPage != currentPage)
            {
                UpdateSongPage();
            }
        }
        else
        {
            currentPage = page;
        }
    }

    public SongPageType GetActivePage()
    {
        return currentPage;
    }

    public void OnToggle()
    {
        // Toggles are ignored while SongMenuPage reports loading, so currentPage never moves ahead
        // of the page being shown.
        if (SongMenuPage.IsLoading())
        {
            return;
        }
       
        currentPage = GetNextPage();
        
        UpdateButton();

        UpdateSongPage();
    }

    public void UpdateButton()
    {
        selectedButtonText.text = SongPageTypeToTitle(currentPage);
        // The unselected label always names the other page; on Home it reads "My" while the
        // selected label reads "All".
        unselectedButtonText.text = SongPageTypeToTitle(GetNextPage());

        UnityEngine.Vector2 f = (currentPage == SongPageType.Home) ? leftButtonPosition : rightButtonPosition;
        selectedGraphic.GetComponent<RectTransform>().DOAnchorPos(f, ToggleSpeed, false);
        // On Home the graphic sits left, so the unselected label aligns right.
        unselectedGraphic.GetComponent<HorizontalLayoutGroup>().childAlignment =
            (currentPage == SongPageType.Home) ? UnityEngine.TextAnchor.MiddleRight : UnityEngine.TextAnchor.MiddleLeft;
    }

    private void UpdateSongPage()
    {
        SongMenuPage.Show(currentPage);
    }

    private SongPageType GetNextPage()
    {
        // Any value other than Home leads to Home.
        return (currentPage == SongPageType.Home) ? SongPageType.MySongs : SongPageType.Home;
    }

    private string SongPageTypeToTitle(SongPageType page)
    {
        switch (page)
        {
            case SongPageType.Home:
                return "All";
            case SongPageType.MySongs:
                return "My";
            default:
                return string.Empty;
        }
    }
}
