/*
 * Loads one weekly challenge by id and shows it as a list of song rows with a banner, colours,
 * time left and per-song ranks. A subclass calls ShowInstance with an id. Reload clears the page
 * and requests the challenge. The result callback then shows the failure or empty panel, or stores
 * the challenge, optionally waits for the banner download, and calls Populate. Populate builds the
 * rows and asks for ranks, and the rank result is matched onto rows by song id. Clear resets the
 * view and removes the rows and their handlers before each load.
 */
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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

    /// <summary>
    /// Captured in Awake before any challenge colour is applied, so Clear can restore it.
    /// </summary>
    private Color defaultBackgroundColor;
    private string lastLoaded;
    private List<ChallengeSongRow> rows = new List<ChallengeSongRow>();

    protected override void Awake()
    {
        base.Awake();
        defaultBackgroundColor = BackgroundImage.color;
    }

    protected void ShowInstance(string id)
    {
        // The same id is not fetched twice in a row, so reopening with "current" keeps the loaded
        // page; Reload is the way to force a refresh.
        if (lastLoaded == id)
        {
            return;
        }

        lastLoaded = id;
        Reload();
    }

    public void Reload()
    {
        Clear();
        PrivarenAPI.WeeklyChallenges.Get(lastLoaded, OnGetChallengeFinished);
    }

    private void Clear()
    {
        ContentAnimator.Hide();
        LoadingIndicator.Show();
        LoadingFailed.Hide();
        NoResults.Hide();
        BackgroundImage.color = defaultBackgroundColor;
        GradientImage.color = defaultBackgroundColor;
        BannerImage.gameObject.SetActive(false);
        TimeLeft.text = String.Empty;
        WeeklyChallenge = null;
        // Handlers are removed through row.SongData, which is the same song object Populate
        // subscribed, so destroyed rows leave no handler behind.
        foreach (var row in rows)
        {
            row.SongData.PropertyChanged -= ReloadRanks;
            Destroy(row.gameObject);
        }
        rows.Clear();
    }

    private void OnGetChallengeFinished(WeeklyChallenge challenge)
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

        if (string.IsNullOrEmpty(WeeklyChallenge.GraphicAssets.BannerTallUrl))
        {
            Populate();
        }
        else
        {
            // Content is hidden again and the loading indicator stays up until the banner arrives;
            // OnBannerDownloaded reveals it and Populate then fills the rows.
            ContentAnimator.Hide();
            LoadingIndicator.Show();
            WeeklyChallenge.FetchBanner(texture =>
            {
                OnBannerDownloaded(texture);
                Populate();
            });
        }
    }

    protected virtual void Populate()
    {
        // A destroyed Unity object compares equal to null, so this stops a response that arrives
        // after the page is gone from touching it.
        if (this == null)
        {
            return;
        }

        var timeLeft = WeeklyChallenge.End - DateTime.UtcNow;
        // Only the largest unit is shown: 1 day 5 hours gives "1 day left", 0 days 3 hours gives
        // "3 hours left"; a past end time leaves the empty text set by Clear.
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
            WeeklyChallengeSong song = WeeklyChallenge.Songs[i];
            if (song != null)
            {
                var row = SongsRoot.InstantiateAndPrepare(SongRowPrefab);
                // The second argument hides the separator line on the final song: with three
                // songs, rows 0 and 1 get a line and row 2 does not.
                row.Initialize(song, (i < WeeklyChallenge.Songs.Count - 1));
                // Any property change on a song requests the ranks again for the whole challenge.
                song.PropertyChanged += ReloadRanks;
                rows.Add(row);
                song.WeeklyChallenge = WeeklyChallenge;
            }
        }

        BackgroundImage.color = (Color) WeeklyChallenge.BackgroundColor;
        GradientImage.color = (Color) WeeklyChallenge.BackgroundColor;

        ReloadRanks();
    }

    private void OnBannerDownloaded(Texture2D texture)
    {
        if (this == null)
        {
            return;
        }

        BannerImage.texture = texture;
        BannerImage.gameObject.SetActive(true);
        ContentAnimator.Show();
        LoadingIndicator.Hide();
    }

    private void ReloadRanks()
    {
        PrivarenAPI.WeeklyChallenges.GetRanks(WeeklyChallenge.Id, OnGetRanksFinished);
    }

    private void OnGetRanksFinished(List<PrivarenAPI.WeeklyChallenges.Ranks> ranks)
    {
        // An empty or failed rank response keeps whatever ranks are already shown; rows without a
        // matching song id also keep their old value.
        if (ranks == null || ranks.Count == 0)
        {
            return;
        }

        foreach (var row in rows)
        {
            var rank = ranks.FirstOrDefault(r => r.SongID == row.SongData.SongId);
            if (rank != null)
            {
                row.RankDisplay.Value = rank.Rank;
            }
        }
    }
}
