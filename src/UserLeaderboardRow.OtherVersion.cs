/*
 * Pins the current user's leaderboard row over the scroll view: the row follows a spacer in the
 * scrolled content and stays clamped inside the viewport when that spacer scrolls out of view.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserLeaderboardRow : SongLeaderboardRow
{
    public RectTransform ViewportTransform;
    public RectTransform ContentTransform;
    public LeaderboardTopBadge WithPublicProfilerankBadge;
    public LeaderboardTopBadge WithoutPublicProfilerankBadge;

    private LeaderboardTopBadge rankBadge;
    private RectTransform rectTransform;
    private RectTransform trackedTransform;

    private float minPositionY;
    private float maxPositionY;

    protected override void Awake() {
        base.Awake();
        rectTransform = transform as RectTransform;
    }

    public void Initialize(LeaderboardRequest.Highscore highscore, int totalScores) {
        base.Initialize(highscore);
        // The badge belongs to whichever widget set the public-profile experiment shows.
        rankBadge = ExperimentsManager.Instance.PublicProfile.Value ? WithPublicProfilerankBadge : WithoutPublicProfilerankBadge;
        rankBadge.SetRank(highscore.Rank, totalScores);
    }

    public void Track(GameObject gameObject) {
        // The bounds keep the row between the top of the viewport and one viewport height below
        // it, offset by half the row's height.
        minPositionY = rectTransform.sizeDelta.y/2f - ViewportTransform.rect.height;
        maxPositionY = -rectTransform.sizeDelta.y/2f;
        trackedTransform = gameObject.transform as RectTransform;
    }

    private void Update() {
        // Update needs Track to have run first; the content scroll plus the spacer's position
        // gives where the row would sit in the list.
        float positionY = Mathf.Clamp(ContentTransform.anchoredPosition.y + trackedTransform.anchoredPosition.y, minPositionY, maxPositionY);
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, positionY);
    }
}
