/*
 * Shows up to three profile pictures from a song's score preview, sliding and fading them in.
 * RetrieveScoresObservable requests the preview and reduces it to user ids, taking friends before
 * global players, and gives an empty list on error. Initialize then rebuilds one item per id and
 * starts a tween that waits the given time before animating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Networking;


public class LeaderboardWidget : MonoBehaviour
{
	private const int NumberOfItems = 3;

	private const float AnimationDuration = 0.6f;
	private const int AnimationStartLeftPadding = 180;
	private const int AnimationEndLeftPadding = 0;
	private const int AnimationStartSpacing = 60;
	private const int AnimationEndSpacing = -15;

	private static readonly YLog Log = new YLog("LeaderboardWidget");

	[SerializeField]
	private CanvasGroup canvasGroup;
	[SerializeField]
	private HorizontalLayoutGroup itemsRoot;
	[SerializeField]
	private LeaderboardWidgetItem itemPrefab;

	private Sequence tweenSequence;
	private TimeSpan animationWaitTime;

	public static IObservable<List<string>> RetrieveScoresObservable(string songId, bool isWeeklyChallenge)
	{
		UrlBuilder url = new UrlBuilder(ApiAddresses.ApiAddress, "/scores/{song_id}/preview")
			.AddSegment("song_id", songId)
			.AddParameter("wc", isWeeklyChallenge);

		var request = new BasicRequest(url);

		// Errors are logged and turned into an empty list, which makes Populate create no items
		// and skip the animation.
		return HTTP.RequestJson<PreviewResponse>(request)
			.Select(response => GetUserIdsFromResponse(response))
			.Catch<List<string>, Exception>(e =>
			{
				Log.Error("Failed to retrieve scores");
				return Observable.Return(new List<string>());
			});
	}

	private static List<string> GetUserIdsFromResponse(ObjectResponse<PreviewResponse> response)
	{
		List<LeaderboardItem> friendsLeaderboard = response.Data.Friends;
		List<LeaderboardItem> globalLeaderboard = response.Data.Global;
			
		List<string> userIds = new List<string>();
		
		// Try to get items from the friends' leaderboard first.
		IListExtensions.Shuffle(friendsLeaderboard);
		// Shuffling before Take picks a random subset rather than the first entries.
		userIds.AddRange(friendsLeaderboard.Take(NumberOfItems).Select(item => item.UserId));
		
		// If there wasn't enough items there, then get some more from the global leaderboard.
		if (userIds.Count < NumberOfItems)
		{
			IListExtensions.Shuffle(globalLeaderboard);
			// Example: with 1 friend and 5 global entries, the 1 friend id is kept and 3 - 1 = 2
			// global ids are added.
			userIds.AddRange(globalLeaderboard.Take(NumberOfItems-userIds.Count).Select(item => item.UserId));
		}
		
		return userIds;
	}

	public void Initialize(SongData songData, TimeSpan animationWaitTime, List<string> userIds)
	{
		this.animationWaitTime = animationWaitTime;
		Populate(userIds, songData);
	}

	public void Hide()
	{
		canvasGroup.alpha = 0;
		canvasGroup.blocksRaycasts = false;
	}

	private void Start()
	{
		Hide();
	}

	private void OnDisable()
	{
		// Completing the sequence jumps it to its end state, so a widget disabled mid-animation is
		// left fully visible with raycasts on.
		if (tweenSequence != null)
			tweenSequence.Complete();
	}

	private void Populate(List<string> userIds, SongData songData)
	{
		// With a weekly challenge the borders take its background color; otherwise null leaves
		// each item's prefab border color.
		Color? borderColor = songData.WeeklyChallenge != null
			? (Color)songData.WeeklyChallenge.BackgroundColor
			: (Color?)null;

		// Destroy is deferred to the end of the frame, so this loop can walk the transform's
		// children while removing them.
		foreach (Transform child in itemsRoot.transform)
		{
			Destroy(child.gameObject);
		}

		foreach (string userId in userIds)
		{
			LeaderboardWidgetItem item = itemsRoot.InstantiateAndPrepare<LeaderboardWidgetItem>(itemPrefab);
			item.Initialize(userId, borderColor);
		}

		if (userIds.Count > 0)
		{
			// Start values for the slide, which the tween brings to 0 padding and -15 spacing.
			itemsRoot.padding.left = AnimationStartLeftPadding;
			itemsRoot.spacing = AnimationStartSpacing;
			AnimateItems();
		}
	}

	private void AnimateItems()
	{
		Hide();

		tweenSequence = DOTween.Sequence();

		// The sequence waits animationWaitTime, then fades in over 0.6 s while padding and spacing
		// tween alongside. Raycasts are unblocked only when the fade finishes.
		tweenSequence.PrependInterval((float)animationWaitTime.TotalSeconds);
		tweenSequence.Append(canvasGroup.DOFade(1, AnimationDuration).OnComplete(() =>
		{
			canvasGroup.blocksRaycasts = true;
		}));

		tweenSequence.Join(DOTween.To(() => itemsRoot.padding.left, value => itemsRoot.padding.left = value, AnimationEndLeftPadding, AnimationDuration));
		tweenSequence.Join(DOTween.To(() => itemsRoot.spacing, value => itemsRoot.spacing = value, AnimationEndSpacing, AnimationDuration));
	}

	private class PreviewResponse
	{
		public List<LeaderboardItem> Friends { get; set; }
		public List<LeaderboardItem> Global { get; set; }
	}
}
