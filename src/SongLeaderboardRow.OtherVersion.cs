/*
 * Displays one leaderboard entry: rank, name, score, level, avatar and follow controls. There are
 * two widget sets, and the public-profile experiment flag decides which container is shown and
 * which score, score image and level widgets receive the data. Initialize sets up the profile
 * button without letting it populate, then fills the row once.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

public class SongLeaderboardRow : PagedListRow<LeaderboardRequest.Highscore> {
    public Text Rank;
    public Text Name;
    public RawImage Image;
    public Image AvatarMask;
    [Header("Without Public Profile")]
    public GameObject WithoutPublicProfileContainer;
    public Text Score;
    public Image ScoreImage;
    public AccumulatingLevelDisplayController Level;
    // ReSharper disable once InconsistentNaming
    public Button FollowButton;
    // ReSharper disable once InconsistentNaming
    public Button UnfollowButton;

    [Header("With Public Profile")]
    public GameObject WithPublicProfileContainer;
    public Text WithPublicProfileScore;
    public Image WithPublicProfileScoreImage;
    public AccumulatingLevelDisplayController WithPublicProfileLevel;
    public PublicProfileAccessControl PublicProfileButton;

    public LeaderboardRequest.Highscore Highscore { get; private set; }
    public SongData SongData { get; private set; }

    private Texture placeholderImage;

    protected virtual void Awake() {
        // The texture assigned in the scene becomes the placeholder that shows while a picture
        // loads or when none arrives.
        placeholderImage = Image.texture;
    }

    public void Initialize(LeaderboardRequest.Highscore highscore, SongData songData) {
        SongData = songData;
        // Weekly-challenge songs tint the avatar mask with the challenge color; otherwise the mask
        // keeps its current color.
        if (SongData.WeeklyChallenge != null) {
            AvatarMask.color = SongData.WeeklyChallenge.BackgroundColor;
        }
        
        Initialize(highscore);
    }

    public override void Initialize(LeaderboardRequest.Highscore highscore) {
        Highscore = highscore;
        // Avoid 2 update calls for follow state by avoiding the populate inside PublicProfileButton initialize function
        PublicProfileButton.Initialize(
            new UserLogic.BasicUserData(Highscore.User.UserID, Highscore.User.Username, Highscore.User.NotPublic),
            AnalyticsConstants.EViewSource.Leaderboard,
            fallback: PublicProfileAccessControl.EDisableAction.DisableButton,
            populate: false
        );
        Populate();
    }

    private void Populate(bool getPicture = true) {
        var publicProfile = ExperimentsManager.Instance.PublicProfile.Value;
        WithPublicProfileContainer.SetActive(publicProfile);
        WithoutPublicProfileContainer.SetActive(!publicProfile);
        if (publicProfile) {
            // These assignments replace the fields, so later Populate calls on this row also write
            // to the public-profile widgets.
            Score = WithPublicProfileScore;
            ScoreImage = WithPublicProfileScoreImage;
            Level = WithPublicProfileLevel;
        }
        // UnfollowButton is toggled only when FollowButton is assigned; users being followed get
        // the unfollow button, and non-public users get a disabled follow button.
        if (FollowButton != null) {
            FollowButton.gameObject.SetActive(!Highscore.User.Following);
            FollowButton.interactable = !Highscore.User.NotPublic;
            UnfollowButton.gameObject.SetActive(Highscore.User.Following);
        }

        Rank.text = Highscore.Rank.ToString();
        Name.text = Highscore.User.Username;
        Score.text = Highscore.Score.ToString();
        // The score color follows rank: medal colors for ranks 1 to 3 and white for the rest.
        ScoreImage.color = SongLeaderboardTopItem.GetColor(Highscore.Rank);

        var accumulatedExp = 0f;
        if (Highscore.User.Levels != null) {
            accumulatedExp = Highscore.User.Levels.AccumulatedExperience();
        }
        // Temp hide bandlevel on vocals
        if (ProfileManager.CurrentInstrument == Instrument.Voice) {
            // For voice the level is hidden but still reset, with experience staying 0 when the
            // user has no levels.
            Level.Hide();
        }
        Level.Reset(accumulatedExp);

        if (getPicture) {
            // The placeholder is restored before each fetch so an earlier picture never shows with
            // new data; the callback skips destroyed rows and uses the placeholder when the
            // texture is null.
            Image.texture = placeholderImage;
            ImageCache.GetTexture(
                ImageCache.GetProfilePictureURL(Highscore.User.UserID, ImageCache.ProfilePictureSize.S),
                texture => {
                    if (this != null) {
                        Image.texture = texture ?? placeholderImage;
                    }
                },
                fakeProgress: false
            );

        }
    }

    public void OnFollowToggled() {
        // The song type is sent as context, or an empty string when there is no song; the row is
        // then repopulated without fetching the picture again.
        SocialManager.ToggleFollow(
            Highscore.User,
            "Leaderboard",
            SongData == null ? string.Empty : SongData.Type.ToString()
        );

        // Update button to load instantly to user
        Populate(false);
    }
}
