/*
 * Drives the weekly challenge screen for one instrument. Show reloads only when the instrument
 * changes, while Reload always wipes the UI and asks ChallengeApi for the challenge. The answer
 * either shows a failure or empty message, or becomes WeeklyChallenge. If it has a tall banner
 * URL, the banner is downloaded before Populate builds the song rows. Each row's song data
 * re-fetches ranks on any property change, and ranks are matched back to rows by song id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeUI : MonoBehaviour
{
    public Fader LoadingIndicator;
    public Fader LoadingFailed;
    public Fader NoResults;

    public Challenge WeeklyChallenge { get; private set; }

    public Image BackgroundImage;
    public Image GradientImage;
    public RawImage BannerImage;
    
    public GameObject SongsRoot;
    public ChallengeSongRow SongRowPrefab;

    public Text TimeLeft;

    public ContentAnimator ContentAnimator;

    /// <summary>
    /// Captured in Awake so Clear can restore it after a challenge's own colour was applied.
    /// </summary>
    private Color defaultBackgroundColor;
    /// <summary>
    /// Starts null, so the first Show with any non-null instrument always loads.
    /// </summary>
    private string lastLoaded;
    private List<ChallengeSongRow> rows = new List<ChallengeSongRow>();

    private void Awake()
    {
        defaultBackgroundColor = BackgroundImage.color;
    }

    public void Show(string finalInstrument)
    {
        // Calling Show again with the same instrument keeps the current content; only Reload
        // forces a fresh request.
        if (lastLoaded == finalInstrument)
        {
            return;
        }

        lastLoaded = finalInstrument;
        Reload();
    }

    public void Reload()
    {
        Clear();

        ChallengeApi.GetChallenge(lastLoaded, OnGetChallengeFinished);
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

        TimeLeft.text = string.Empty;

        WeeklyChallenge = null;

        // Unsubscribe before destroying so later changes on these song objects no longer trigger
        // rank reloads for a discarded screen.
        foreach (var row in rows)
        {
            row.SongData.PropertyChanged -= ReloadRanks;
            Destroy(row.gameObject);
        }
        rows.Clear();
    }

    private void OnGetChallengeFinished(Challenge challenge)
    {
        // Content is revealed and the spinner hidden before the checks, so the failure and empty
        // messages below are visible.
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

        // With a banner URL the spinner stays up until the download callback shows the banner and
        // then builds the rows.
        if (string.IsNullOrEmpty(WeeklyChallenge.GraphicAssets.BannerTallUrl))
        {
            Populate();
        }
        else
        {
            ContentAnimator.Hide();
            LoadingIndicator.Show();
            WeeklyChallenge.DownloadBanner((texture) =>
            {
                OnBannerDownloaded(texture);
                Populate();
            });
        }
    }

    protected virtual void Populate()
    {
        // Unity's overloaded equality treats a destroyed component as null, so this stops a late
        // async callback from touching a destroyed screen.
        if (this == null) { return; }
        
        // For 2 days 5 hours left the text is "2 days left", for 1 hour 20 minutes "1 hour left",
        // for 45 minutes "45 minutes left"; once expired it stays empty from Clear.
        var timeLeft = WeeklyChallenge.End - DateTime.UtcNow;
        if (timeLeft > TimeSpan.Zero)
        {
            if (timeLeft.Days > 0)
            {
                TimeLeft.text = string.Concat(timeLeft.Days, timeLeft.Days == 1 ? " day left" : " days left");
            }
            else if (timeLeft.Hours > 0)
            {
                TimeLeft.text = string.Concat(timeLeft.Hours, timeLeft.Hours == 1 ? " hour left" : " hours left");
            }
            else
            {
                TimeLeft.text = string.Concat(timeLeft.Minutes, timeLeft.Minutes == 1 ? " minute left" : " minutes left");
            }
        }
        
        // Build the UI
        for (var i = 0; i < WeeklyChallenge.Songs.Count; ++i)
        {
            var song = WeeklyChallenge.Songs[i];
            // Skipped nulls still count toward the index, so with 3 entries the second Initialize
            // argument is true for i=0 and 1 and false only at i=2.
            if (song == null) { continue; }
            
            var row = SongsRoot.InstantiateAndPrepare(SongRowPrefab);
            row.Initialize(song, i < WeeklyChallenge.Songs.Count - 1);
            // Any property change on a song triggers a full rank re-fetch for the challenge.
            song.PropertyChanged += ReloadRanks;
            rows.Add(row);

            song.WeeklyChallenge = WeeklyChallenge;
        }

        BackgroundImage.color = WeeklyChallenge.BackgroundColor;
        GradientImage.color = WeeklyChallenge.BackgroundColor;

        // First rank fetch after building rows, since no song has changed yet.
        ReloadRanks();
    }

    private void OnBannerDownloaded(Texture2D texture)
    {
        if (this == null) { return; }

        BannerImage.texture = texture;
        BannerImage.gameObject.SetActive(true);
        ContentAnimator.Show();
        LoadingIndicator.Hide();
    }

    private void ReloadRanks()
    {
        ChallengeApi.GetRanks(WeeklyChallenge.Id, OnGetRanksFinished);
    }

    private void OnGetRanksFinished(List<ChallengeApi.SongRank> ranks)
    {
        // A failed or empty rank answer leaves the current rank displays untouched.
        if (ranks == null || ranks.Count == 0)
        {
            return;
        }
        
        foreach (var row in rows)
        {
            // Rows whose song id has no entry in the answer keep whatever rank they showed before.
            var rank = ranks.FirstOrDefault(x => x.SongID == row.SongData.SongId);
            
            if (rank != null)
            {
                row.RankDisplay.Value = rank.Rank;
                row.RankDisplay.BadgeRank.SetRank(rank.Rank, rank.PlayersCount);
            }
        }
    }
}
