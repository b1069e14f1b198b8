/*
 * Fills one leaderboard row from a highscore entry: rank, name, score with a rank color, level,
 * follow state and an avatar loaded asynchronously. Awake keeps the prefab's texture as a
 * placeholder, which is shown while an avatar loads and when loading yields null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SongLeaderboardRow : PagedListRow<LeaderboardApi.HighscoreEntry>
{
    public Text Rank;
    public Text Name;
    public Text Score;
    public Image ScoreImage;
    public AccumulatingLevelDisplayController Level;
    public RawImage Image;
    public Image AvatarMask;
    public Button FollowButton;
    public Button UnfollowButton;

    public LeaderboardApi.HighscoreEntry Highscore { get; private set; }
    public SongData SongData { get; private set; }
    private Texture placeholderImage;

    protected virtual void Awake()
    {
        placeholderImage = Image.texture;
    }

    /// <summary>
    /// Tints the avatar mask with the weekly challenge color when there is one; SongData is kept
    /// for the follow event.
    /// </summary>
    public void Initialize(LeaderboardApi.HighscoreEntry highscore, SongData songData)
    {
        SongData = songData;
        if (SongData.WeeklyChallenge != null)
            AvatarMask.color = SongData.WeeklyChallenge.BackgroundColor;
        Initialize(highscore);
    }

    public override void Initialize(LeaderboardApi.HighscoreEntry highscore)
    {
        Highscore = highscore;
        Populate();
    }

    void Populate(bool shouldReloadImage = true)
    {
        Rank.text = Highscore.Rank.ToString();
        Name.text = Highscore.User.Username;
        Score.text = Highscore.Score.ToString();
        ScoreImage.color = SongLeaderboardTopItem.GetColor(Highscore.Rank);
        var level = 0f;
        // Users without level data show level 0.
        if (Highscore.User.Levels != null)
            level = Profile.MasterLevelFromDict(Highscore.User.Levels);
        Level.Reset(level);

        // Follow controls are optional; when FollowButton is set, UnfollowButton is used too. A
        // followed user shows the unfollow button, and a non-public user's follow button is not
        // interactable.
        if (FollowButton != null)
        {
            FollowButton.gameObject.SetActive(!Highscore.User.Following);
            FollowButton.interactable = !Highscore.User.NotPublic;
            UnfollowButton.gameObject.SetActive(Highscore.User.Following);
        }

        if (shouldReloadImage)
        {
            Image.texture = placeholderImage;
            AvatarLoadHelper.LoadTexture(AvatarLoadHelper.GetAvatarURLForProfileId(Highscore.User.UserID), (Texture2D texture) =>
            {
                // The row may be destroyed before the download finishes, and Unity's null check
                // stops the callback from touching it.
                if (this != null)
                    Image.texture = texture ?? placeholderImage;
            });
        }
    }

    public void OnFollowToggled()
    {
        FriendManager.ToggleFollow(Highscore.User, "Leaderboard", SongData == null ? string.Empty : SongData.Type.ToString());
        // Redraws the follow state without fetching the avatar again.
        Populate(shouldReloadImage: false);
    }
}
