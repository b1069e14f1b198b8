/*
 * A track row that keeps its name and difficulty in its UI widgets, so the getters read back what
 * those widgets hold. A click raises OnTrackSelected, or does nothing when there is no subscriber.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TrackSelectionRow : MonoBehaviour {
	public event Action OnTrackSelected;
	
	[SerializeField] private Text trackNameUI;
	[SerializeField] private AccumulatingLevelDisplayController difficultyLevelUI;

	public string TrackName {
		set {
			trackNameUI.text = value;
		}
		get {
			return trackNameUI.text;
		}
	}
	
	public float TrackDifficulty {
		set {
			difficultyLevelUI.Reset(value);
		}
		get {
			return difficultyLevelUI.Level;
		}
	}
	
	public void OnTrackClicked() {
		if (OnTrackSelected != null) {
			OnTrackSelected();
		}
	}
}
