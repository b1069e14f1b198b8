/*
 * Each ShowTrack call adds one new row. The row comes from the row template via
 * InstantiateAndPrepare under the template's own parent. It gets the name, difficulty and
 * selection callback, then it is activated.
 */
using System;
using UnityEngine;

public class TrackSelectionMenu : SimpleMenuPage<TrackSelectionMenu> {
	[SerializeField] private TrackSelectionRow rowPrefab;
	
	public void ShowTrack(string trackName, float trackDifficulty, Action OnTrackSelected) {
		Transform parent = rowPrefab.transform.parent;
		TrackSelectionRow row = parent.InstantiateAndPrepare(rowPrefab);
		row.TrackName = trackName;
		// Negative difficulty is clamped to zero; for example -1.5 becomes 0, while 2.5 stays 2.5.
		row.TrackDifficulty = Mathf.Max(trackDifficulty, 0) ;
		row.OnTrackSelected += OnTrackSelected;
		row.gameObject.SetActive(true);
	}
}
