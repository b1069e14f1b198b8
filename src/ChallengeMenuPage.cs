/*
 * Base page that loads one weekly challenge by id, shows its time left, color and tall banner,
 * builds a song row per song and fills in the player's ranks. ShowInstance triggers Reload, which
 * clears the previous content and requests the challenge. The response callback populates right
 * away or after the banner download. Each song's PropertyChanged is hooked to rerun the rank
 * request, and Clear unhooks it before destroying the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public abstract class ChallengeMenuPage<T> : AnimatedMenuPage<T> where T : ChallengeMenuPage<T>
{
    public WeeklyChallenge WeeklyChallenge { get; private set; }
    public Fader LoadingIndicator;
    public Fader LoadingFailed;
    public Fader NoResults;
    public Image BackgroundImage;
    public Image GradientImage;
    public RawImage BannerImage;
    public GameObject SongsRoot;
    public ChallengeSongRow SongRowPrefab;
    public Text TimeLeft;

    Color defaultBackgroundColor;

    protected override void Awake()
    {
        base.Awake();

        defaultBackgroundColor = BackgroundImage.color;
    }

    /// <summary>
    /// Id of the last requested challenge; Reload fetches it again.
    /// </summary>
    string lastLoaded;
    protected void ShowInstance(string instanceId)
    {
        // Asking for the same id again keeps the current content without a new request.
        if (lastLoaded == instanceId)
        {
            return;
        }

        lastLoaded = instanceId;

        Reload();
    }

    public void Reload()
    {
        Clear();
        WeeklyChallengeRestClient.GetWeeklyChallenge(lastLoaded, OnGetChallengeFinished);
    }

    void Clear()
    {
        ContentAnimator.Hide();

        LoadingIndicator.Show();
        LoadingFailed.Hide();
        NoResults.Hide();

        BackgroundImage.color = defaultBackgroundColor;
        GradientImage.color = defaultBackgroundColor;
        BannerImage.gameObject.SetActive(false);
        TimeLeft.text = string.Empty;

        WeeklyChallenge = null;

        // Unhooking before destroying stops song changes from requesting ranks for rows that no
        // longer exist.
        foreach (var row in rows)
        {
            row.SongData.PropertyChanged -= ReloadRanks;
            UnityEngine.Object.Destroy(row.gameObject);
        }
        rows.Clear();
    }

    void OnGetChallengeFinished(WeeklyChallenge challenge)
    {
        ContentAnimator.Show();
        LoadingIndicator.Hide();

        if (challenge == null)
        {
            LoadingFailed.Show();
            return;
        }

        if (challenge.Songs == null || challenge.Songs.Count == 0)
        {
            NoResults.Show();
            return;
        }

        WeeklyChallenge = challenge;

        // Without a banner URL the content appears at once. Otherwise the loading indicator stays
        // up until the banner arrives, and OnBannerDownloaded runs before Populate.
        if (string.IsNullOrEmpty(WeeklyChallenge.GraphicAssets.BannerTallUrl))
        {
            Populate();
        }
        else
        {
            ContentAnimator.Hide();
            LoadingIndicator.Show();
            WeeklyChallenge.DownloadBannerTall(banner => {
                OnBannerDownloaded(banner);
                Populate();
            });
        }
    }

    List<ChallengeSongRow> rows = new List<ChallengeSongRow>();

    protected virtual void Populate()
    {
        // Populate can run from the download callback after the page was destroyed, and Unity's
        // null check catches that.
        if (this == null)
        {
            return;
        }

        var timeLeft = WeeklyChallenge.End - DateTime.UtcNow;
        // Only the largest unit is shown: 1 day 5 hours gives "1 day left", and 3 hours 20 minutes
        // gives "3 hours left". An ended challenge keeps the empty text set by Clear.
        if (timeLeft.Ticks > 0)
        {
            if (timeLeft.Days > 0)
            {
                TimeLeft.text = timeLeft.Days + (timeLeft.Days == 1 ? " day left" : " days left");
            }
            else if (timeLeft.Hours > 0)
            {
                TimeLeft.text = timeLeft.Hours + (timeLeft.Hours == 1 ? " hour left" : " hours left");
            }
            else
            {
                TimeLeft.text = timeLeft.Minutes + (timeLeft.Minutes == 1 ? " minute left" : " minutes left");
            }
        }

        for (int i = 0; i < WeeklyChallenge.Songs.Count; i++)
        {
            var song = WeeklyChallenge.Songs[i];
            if (song == null)
            {
                continue;
            }

            var row = SongsRoot.InstantiateAndPrepare(SongRowPrefab);
            // The separator line is shown on every row except the one for the last index.
            row.Initialize(song, i < WeeklyChallenge.Songs.Count - 1);
            song.PropertyChanged += ReloadRanks;
            rows.Add(row);
            // Each song gets a back reference to its challenge.
            song.WeeklyChallenge = WeeklyChallenge;
        }

        BackgroundImage.color = WeeklyChallenge.BackgroundColor;
        GradientImage.color = WeeklyChallenge.BackgroundColor;

        ReloadRanks();
    }

    void OnBannerDownloaded(Texture2D banner)
    {
        if (this == null)
        {
            return;
        }

        BannerImage.texture = banner;
        BannerImage.gameObject.SetActive(true);
        ContentAnimator.Show();
        LoadingIndicator.Hide();
    }

    void ReloadRanks()
    {
        WeeklyChallengeRestClient.GetWeeklyChallengeRanks(WeeklyChallenge.Id, OnGetRanksFinished);
    }

    void OnGetRanksFinished(List<WeeklyChallengeRestClient.ChallengeRank> ranks)
    {
        // An empty or failed rank response leaves the existing rank displays untouched.
        if (ranks == null || ranks.Count == 0)
        {
            return;
        }

        foreach (var row in rows)
        {
            // Ranks are matched to rows by song id, and rows without a match keep their current
            // values.
            var rank = ranks.FirstOrDefault(r => r.SongID == row.SongData.SongId);
            if (rank != null)
            {
                row.RankDisplay.Value = rank.Rank;
                row.RankDisplay.BadgeRank.SetRank(rank.Rank, rank.PlayersCount);
            }
        }
    }
}
