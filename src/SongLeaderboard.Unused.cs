/*
 * Fetches a song's scores from the server and renders them as a leaderboard. LeaderboardRequest
 * builds the GET request and passes the parsed response to a callback, or null on failure.
 * SongLeaderboard asks for 20 entries and moves the current user's entry ahead of others with the
 * same score. It then fills the top items, followed by a scroll list of rows with spacers where
 * ranks skip. The user's own row is a separate UserLeaderboardRow that follows a spacer placed at
 * the user's position, and its LeaderboardTopBadge picks a percentile badge from the rank and the
 * total player count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public static class LeaderboardRequest {
	public class GetLeaderboardResponse {
		public List<Highscore> Highscores { get; set; }
		[JsonProperty("total_scores")]
		public int TotalScores { get; set; }
	}

	public class Highscore {
		public int Rank { get; set; }
		public int Score { get; set; }
		public PublicProfile User { get; set; }
	}

	private static RestRequest requestClient = new RestRequest();

	public static void GetLeaderboard(
		SongData songData,
		LeaderboardType type,
		bool weeklyChallenge,
		int? part,
		int limit,
		Action<GetLeaderboardResponse> cb) {
		// The song id and the lower-cased enum name fill the path, limit and the weekly-challenge
		// flag always go into the query, and part is added only when given.
		var request = new SpecificRequestData("/scores/{songID}/{type}", BestHTTP.HTTPMethods.Get);
		request.SetUrlParam("songID", songData.SongId);
		request.SetUrlParam("type", type.ToString().ToLower());
		request.AddQueryValue("limit", limit);

		request.AddQueryValue("wc", weeklyChallenge);

		if (part != null) {
			request.AddQueryValue("part", (int)part.Value);
		}
		requestClient.Execute<GetLeaderboardResponse>(request, (resp) => GetLeaderboardFinished(resp, cb));
	}

	private static void GetLeaderboardFinished(RestResponse<GetLeaderboardResponse> resp, Action<GetLeaderboardResponse> cb) {
		// Failure reaches the caller as a null argument, which SongLeaderboard shows as a network
		// error.
		if (!resp.IsSuccess) {
			resp.LogFailedResponse("Could not get leaderboard");
			cb(null);
			return;
		}

		cb(resp.Data);
	}
}

public class LeaderboardTopBadge : MonoBehaviour {
	private const int ScoresMinLimit = 20;

	[SerializeField]
	private Image BadgeImage;
	[SerializeField]
	private Sprite BadgeTop1;
	[SerializeField]
	private Sprite BadgeTop5;
	[SerializeField]
	private Sprite BadgeTop10;
	[SerializeField]
	private Sprite BadgeTop20;

	private int totalPlayers;

	public void SetRank(int rank, int totalPlayers) {
		this.totalPlayers = totalPlayers;
		// A badge needs at least 20 players and a positive rank within the top 20 percent;
		// otherwise it is hidden.
		if (totalPlayers < ScoresMinLimit || rank <= 0 || rank > GetPercentile(ScoresMinLimit)) {
			gameObject.SetActive(false);
			return;
		}

		// Thresholds are checked from best to worst, e.g. with 50 players top 1 percent is rank 1,
		// top 5 is up to 3, top 10 is up to 5 and top 20 is up to 10.
		if (rank <= GetPercentile(1)) {
			BadgeImage.sprite = BadgeTop1;
		} else if (rank <= GetPercentile(5)) {
			BadgeImage.sprite = BadgeTop5;
		} else if (rank <= GetPercentile(10)) {
			BadgeImage.sprite = BadgeTop10;
		} else {
			BadgeImage.sprite = BadgeTop20;
		}

		gameObject.SetActive(true);
	}

	private int GetPercentile(int percentage) {
		// Rounds up, so with any positive player count a percentile covers at least one rank; 50
		// players at 5 percent gives 2.5, which rounds to 3.
		return Mathf.CeilToInt((totalPlayers * percentage) / 100f);
	}
}

public class SongLeaderboard : MonoBehaviour {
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

    public SongData SongData { get { return songDataProperty.Value; } }
    public LeaderboardType LeaderboardType { get; private set; }
    public int? Part { get; private set; }

    private ReactiveProperty<SongData> songDataProperty;
    private Dictionary<Graphic, Color> defaultColors;
    private List<GameObject> items = new List<GameObject>();

    private void Awake() {
        songDataProperty = new ReactiveProperty<SongData>(Reload);
    }

    private void OnDestroy() {
        songDataProperty.Value = null;
    }

    public void Initialize(SongData songData, LeaderboardType type, int? part=null)
    {
        // Opening again with the same song, type and part skips analytics and the reload.
        if (SongData == songData && LeaderboardType == type && Part == part)
            return;

        AnalyticsProperties.Register("Leaderboard",
            new Dictionary<string, object> {
                { "Menu Variant", type },
            });
        AnalyticsDispatcher.SendLog("Leaderboard Opened",
            new Dictionary<string, object> {
                { "Leaderboard Type", type },
            });

        songDataProperty.Value = songData;
        LeaderboardType = type;
        Part = part;

        // store original colors on the fly as they're not set when we're in start
        if (defaultColors == null) {
            defaultColors = new Dictionary<Graphic, Color>();
            foreach (var graphic in BackgroundColoredImages) {
                defaultColors.Add(graphic, graphic.color);
            }
        }

        // A weekly challenge tints every background image with its color; without one, each image
        // returns to the color captured on the first call.
        foreach (var graphic in BackgroundColoredImages) {
            graphic.color = SongData.WeeklyChallenge != null ? SongData.WeeklyChallenge.BackgroundColor : defaultColors[graphic];
        }

        Reload();
    }

    public void Reload() {
        LoadingIndicator.Show();
        NoResults.Hide();
        LoadingFailed.Hide();
        Content.Hide();
        
        // Requests at most 20 scores and flags weekly-challenge songs.
        LeaderboardRequest.GetLeaderboard(SongData, LeaderboardType, SongData.WeeklyChallenge != null, Part, 20, OnGetLeaderboardFinished);
    }

    private void OnGetLeaderboardFinished(LeaderboardRequest.GetLeaderboardResponse response) {
        if (this == null) {
            // PR was crashing when navigating away before request completed
            return;
        }
        LoadingIndicator.Hide();

        var highscores = response != null ? response.Highscores : null;
        if (highscores == null) {
            // error in network
            LoadingFailed.Show();
            return;
        }
        if (highscores.Count == 0) {
            // no highscores
            NoResults.Show();
            return;
        }

        // Reordering happens before the top items are filled, so the user can take a top slot they
        // share by score.
        MakeUserFirst(highscores);
        for (int i = 0; i < TopItems.Length; i++) {
            if (highscores.Count > i) {
                TopItems[i].Initialize(highscores[i]);
                TopItems[i].gameObject.SetActive(true);
            } else {
                TopItems[i].gameObject.SetActive(false);
            }
        }

        // Rows from a previous load are destroyed before the list is rebuilt.
        foreach (var item in items) {
            Destroy(item);
        }
        items.Clear();

        UserLeaderboardRow.gameObject.SetActive(false);
        int previousRank = 0;
        foreach (var highscore in highscores) {
            // A spacer marks a gap in ranks, e.g. rank 5 followed by rank 8.
            if (previousRank > 0 && highscore.Rank > previousRank + 1) {
                items.Add(ScrollRect.content.InstantiateAndPrepare(SpacerPrefab));
            }
            previousRank = highscore.Rank;

            if (highscore.User.Username == ProfileManager.Instance.Current.Username) {
                // add a spacer where the user's row belongs and make the user row track it.
                var upperSpacer = ScrollRect.content.InstantiateAndPrepare(SpacerPrefab);
                items.Add(upperSpacer);
                UserLeaderboardRow.gameObject.SetActive(true);
                // The total score count lets the badge compute percentiles.
                UserLeaderboardRow.Initialize(highscore, response.TotalScores);
                UserLeaderboardRow.Track(upperSpacer);
                continue;
            }

            var leaderboardRow = ScrollRect.content.InstantiateAndPrepare(LeaderboardRowPrefab);
            leaderboardRow.Initialize(highscore, SongData);
            items.Add(leaderboardRow.gameObject);
        }
        Content.Show();
    }

    private void MakeUserFirst(List<LeaderboardRequest.Highscore> highscores) {
        // Make the user first so after the switch he will be in top 1
        int userPosition = 0;
        for (; userPosition < highscores.Count; userPosition++) {
            if (highscores[userPosition].User.Username == ProfileManager.Instance.Current.Username) {
                break;
            }
        }
        
        if (userPosition >= highscores.Count) {
            // User is not in top20
            return; 
        }


        LeaderboardRequest.Highscore userScore = highscores[userPosition];
        // Because the search starts from the top, the swap target is the first entry with the
        // user's score, and it is the user's own index when no earlier entry ties.
        int swapPosition = 0;
        for (; swapPosition < highscores.Count; swapPosition++) {
            if (highscores[swapPosition].Score == userScore.Score) {
                break;
            }
        }

        if (userPosition == swapPosition) {
            return;
        }

        // swap user with whoever is there
        // swap ranks but only integers.
        // If user rank is 2 and top1's is 1, they will be 1 and 2.
        // But if user's rank is 2 and top1's is 3, user will be 3 and 2.
        int userRank = userScore.Rank;
        userScore.Rank = highscores[swapPosition].Rank;
        highscores[swapPosition].Rank = userRank;

        // Positions are swapped after ranks, so each rank stays with its slot; e.g. the user at
        // index 2 with rank 3 and the entry at index 0 with rank 1, both scoring 500, end with the
        // user at index 0 holding rank 1.
        highscores[userPosition] = highscores[swapPosition];
        highscores[swapPosition] = userScore;
    }
}
