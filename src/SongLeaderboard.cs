/*
 * Shows one page of highscores for a song, leaderboard type and optional part, with the top
 * entries in dedicated slots and all entries in a scroll list. Initialize ignores repeat calls
 * with the same arguments, applies challenge colors, and calls Reload, which requests 20 scores.
 * OnGetLeaderboardFinished then moves the current user ahead of anyone tied with them, fills
 * TopItems, and rebuilds the list rows, putting spacers at gaps in rank. The user's own entry gets
 * a placeholder spacer that the floating UserLeaderboardRow follows.
 */
using JsonFx.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SongLeaderboard : MonoBehaviour
{
    public SongLeaderboardTopItem[] TopItems;
    public Fader Content;
    public Fader LoadingIndicator;
    public Fader LoadingFailed;
    public Fader NoResults;

    public ScrollRect ScrollRect;
    public UserLeaderboardRow UserLeaderboardRow;
    public SongLeaderboardRow LeaderboardRowPrefab;
    public GameObject SpacerPrefab;

    public Image[] BackgroundColoredImages;

    private ViewModelProperty<SongData> songDataProperty;
    public SongData SongData { get { return songDataProperty.Value; } }
    public LeaderboardType LeaderboardType { get; private set; }
    public int? Part { get; private set; }

    private List<GameObject> items = new List<GameObject>();

    void Awake()
    {
        songDataProperty = new ViewModelProperty<SongData>(Reload);
    }

    void OnDestroy()
    {
        songDataProperty.Value = null;
    }

    public void Initialize(SongData songData, LeaderboardType leaderboardType, int? part = null)
    {
        // Skipping an identical request avoids reloading the list when the same tab is shown
        // again.
        if (this.SongData == songData &&
            this.LeaderboardType == leaderboardType &&
            this.Part == part)
            return;

        songDataProperty.Value = songData;
        LeaderboardType = leaderboardType;
        Part = part;

        if (SongData.WeeklyChallenge != null)
        {
            foreach (var image in BackgroundColoredImages)
                image.color = SongData.WeeklyChallenge.BackgroundColor;
        }

        Reload();
    }

    public void Reload()
    {
        LoadingIndicator.Show();
        NoResults.Hide();
        LoadingFailed.Hide();
        Content.Hide();

        LeaderboardApi.GetHighscores(SongData, LeaderboardType, SongData.WeeklyChallenge != null, Part, 20, OnGetLeaderboardFinished);
    }

    private void OnGetLeaderboardFinished(List<LeaderboardApi.HighscoreEntry> highscores)
    {
        // Unity's == reports a destroyed component as null, so a response that arrives after the
        // page is gone is dropped.
        if (this == null)
            return;

        LoadingIndicator.Hide();
        // null means the request failed; an empty list means it succeeded but returned no scores.
        if (highscores == null)
        {
            LoadingFailed.Show();
            return;
        }

        if (highscores.Count == 0)
        {
            NoResults.Show();
            return;
        }

        MakeUserFirst(highscores);

        // The top slots show the first entries, and slots past the end of the list are hidden.
        // These entries also appear again in the scroll list below.
        for (int i = 0; i < TopItems.Length; i++)
        {
            if (highscores.Count > i)
            {
                TopItems[i].Initialize(highscores[i]);
                TopItems[i].gameObject.SetActive(true);
            }
            else
            {
                TopItems[i].gameObject.SetActive(false);
            }
        }

        foreach (var item in items)
            Destroy(item);
        items.Clear();

        UserLeaderboardRow.gameObject.SetActive(false);

        int lastRank = 0;
        foreach (var highscore in highscores)
        {
            // A spacer marks a jump in rank, such as 5 followed by 42; the first entry never gets
            // one.
            if (lastRank > 0 && highscore.Rank > lastRank + 1)
            {
                items.Add(ScrollRect.content.InstantiateAndPrepare(SpacerPrefab));
            }
            lastRank = highscore.Rank;

            if (highscore.User.Username == ProfileManager.Instance.Current.Username)
            {
                var otherGO = ScrollRect.content.InstantiateAndPrepare(SpacerPrefab);
                items.Add(otherGO);

                UserLeaderboardRow.gameObject.SetActive(true);
                UserLeaderboardRow.Initialize(highscore);
                UserLeaderboardRow.Track(otherGO);
            }
            else
            {
                var row = ScrollRect.content.InstantiateAndPrepare(LeaderboardRowPrefab);
                row.Initialize(highscore, SongData);
                items.Add(row.gameObject);
            }
        }

        Content.Show();
    }

    /// <summary>
    /// Finds the user's entry and the first entry with the same score, then swaps their list
    /// positions and ranks. For example, A 900 rank 1, B 800 rank 2, user 800 rank 3 becomes A rank
    /// 1, user rank 2, B rank 3. Nothing changes if the user is absent or already first among the
    /// tie.
    /// </summary>
    private void MakeUserFirst(List<LeaderboardApi.HighscoreEntry> results)
    {
        int userIndex = 0;
        for (; userIndex < results.Count; userIndex++)
        {
            if (results[userIndex].User.Username == ProfileManager.Instance.Current.Username)
                break;
        }

        if (userIndex >= results.Count)
            return;

        var userHighscore = results[userIndex];
        int tiedIndex = 0;
        for (; tiedIndex < results.Count; tiedIndex++)
        {
            if (results[tiedIndex].Score == userHighscore.Score)
                break;
        }

        if (userIndex == tiedIndex)
            return;

        var userRank = userHighscore.Rank;
        userHighscore.Rank = results[tiedIndex].Rank;
        results[tiedIndex].Rank = userRank;

        results[userIndex] = results[tiedIndex];
        results[tiedIndex] = userHighscore;
    }
}
