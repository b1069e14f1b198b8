/*
 * Builds contextual menu items for song actions and adds song, task and mission ids to analytics.
 * Both list builders filter the requested actions for a song entry or for song data, then pass
 * each action through shared favorite logic. That logic swaps a Favorite or Unfavorite entry to
 * match the song's current state and attaches the opposite action as its toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Privaren.Models;


public class ExtrasContextualMenu : AbstractContextualMenu<ExtrasAction>
{
	private readonly SongData _songData;
	private readonly Mission _mission;

	/// <summary>
	/// The event name is the chosen item's label followed by " Contextual".
	/// </summary>
	protected override void TryTrackingActionSelectedAnalytics(ActionMenuItem selectedItem)
	{
		Analytics.TrackEvent($"{selectedItem.Label} Contextual", GetAnalyticsData(), true, false);
	}

	protected override Dictionary<string, object> GetAnalyticsData()
	{
		var analytics = base.GetAnalyticsData();
		analytics["Song Id"] = _songData.SongId;

		// Task Id is added only when there is a mission, and Mission Id only when that mission has
		// a parent.
		if (_mission != null)
		{
			analytics["Task Id"] = _mission.Id;

			if (_mission.ParentMission != null)
			{
				analytics["Mission Id"] = _mission.ParentMission.Id;
			}
		}

		return analytics;
	}

	private static List<ActionMenuItem<ExtrasAction>> GetSingleItemListAndPopulate(List<ExtrasAction> actions, SongEntry songEntry, Mission mission)
	{
		return TryAndPopulate(
			() => DataUtils.FilterActions(actions, songEntry),
			action => RefreshChallengeAndPopulate(action, songEntry, mission));
	}

	private static List<ActionMenuItem<ExtrasAction>> GetListAndPopulate(List<ExtrasAction> actions, SongData songData, Mission mission)
	{
		return TryAndPopulate(
			() => DataUtils.FilterActions(actions, songData),
			action => ReportAndPopulate(action, songData, mission));
	}

	/// <summary>
	/// Runs the filter once, turns each remaining action into a menu item in the same order, and
	/// upcasts the list to the base item type. An empty filter result gives an empty list.
	/// </summary>
	private static List<ActionMenuItem<ExtrasAction>> TryAndPopulate(Func<List<ExtrasAction>> getActionList, Func<ExtrasAction, ExtrasActionMenuItem> getMenuItem)
	{
		List<ExtrasAction> actionList = getActionList();

		List<ExtrasActionMenuItem> actionMenuItems = new List<ExtrasActionMenuItem>();
		foreach (ExtrasAction action in actionList)
		{
			actionMenuItems.Add(getMenuItem(action));
		}

		return actionMenuItems.Cast<ActionMenuItem<ExtrasAction>>().ToList();
	}

	/// <summary>
	/// The favorite state is read from the entry's Song.
	/// </summary>
	private static ExtrasActionMenuItem RefreshChallengeAndPopulate(ExtrasAction action, SongEntry songEntry, Mission mission)
	{
		return FavoriteSongAndPopulate(action, eachAction => DataUtils.CreateActionFunc(eachAction, songEntry, mission), songEntry.Song);
	}

	private static ExtrasActionMenuItem ReportAndPopulate(ExtrasAction action, SongData songData, Mission mission)
	{
		return FavoriteSongAndPopulate(action, eachAction => DataUtils.CreateActionFunc(eachAction, songData, mission), songData);
	}

	private static ExtrasActionMenuItem FavoriteSongAndPopulate(ExtrasAction action, Func<ExtrasAction, Action<IObserver<Unit>>> getActionFunc, SongData songData)
	{
		// Either favorite action is replaced by the one the song needs now. For a favorited song a
		// requested Favorite becomes Unfavorite; for any other song Unfavorite becomes Favorite.
		switch (action)
		{
			case ExtrasAction.Favorite:
			case ExtrasAction.Unfavorite:
				action = songData.IsFavoriteSong
					? ExtrasAction.Unfavorite
					: ExtrasAction.Favorite;
				break;
		}

		Func<ExtrasAction, ExtrasActionMenuItem> createMenuItem = eachAction => new ExtrasActionMenuItem(eachAction, getActionFunc(eachAction));
		ExtrasActionMenuItem actionObservable = createMenuItem(action);

		// The item gets a toggle to the opposite action, checked against IsFavoriteSong, with the
		// flag true for Favorite and false for Unfavorite. Other actions get no toggle.
		switch (action)
		{
			case ExtrasAction.Favorite:
				return actionObservable.WithToggleAction(ExtrasAction.Unfavorite, getActionFunc(ExtrasAction.Unfavorite), 
					() => songData.IsFavoriteSong
					, true);
			case ExtrasAction.Unfavorite:
				return actionObservable.WithToggleAction(ExtrasAction.Favorite, getActionFunc(ExtrasAction.Favorite), 
					() => songData.IsFavoriteSong
					, false);
			default:
				return actionObservable;
		}
	}
}
