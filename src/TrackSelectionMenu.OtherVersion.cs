using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu for selecting a track (song).
/// Example usage:
/// Instance.ShowTrack("Fox on the Run", 3, () => Debug.Log("song selected"));
/// Instance.ShowTrack("Ghost Rider", 4, () => Debug.Log("other song selected"));
/// </summary>
public class TrackSelectionMenu : SimpleMenuPage<TrackSelectionMenu>
{
    [SerializeField]
    private TrackSelectionRow rowPrefab;

    /// <summary>
    /// The hidden rowPrefab works as a template. Each call makes one more row under the same
    /// parent, and nothing in this class removes earlier rows.
    /// </summary>
    public void ShowTrack(string trackName, float difficultyLevel, Action onTrackSelected)
    {
        var parentTransform = rowPrefab.transform.parent;
        var trackSelectionRow = parentTransform.InstantiateAndPrepare(rowPrefab);
        trackSelectionRow.TrackName = trackName;
        // A negative difficulty becomes 0, so -1 shows as 0. NaN also fails the >= test and
        // becomes 0.
        trackSelectionRow.TrackDifficulty = difficultyLevel >= 0 ? difficultyLevel : 0f;
        // Every row keeps its own subscriber, so each row calls back only the action it was
        // created with.
        trackSelectionRow.OnTrackSelected += onTrackSelected;
        trackSelectionRow.gameObject.SetActive(true);
    }
}

/// <summary>
/// Component for a single row inside TrackSelectionMenu
/// </summary>
public class TrackSelectionRow : MonoBehaviour
{
    [SerializeField]
    private Text trackNameUI;

    [SerializeField]
    private AccumulatingLevelDisplayController difficultyLevelUI;

    public string TrackName { get { return trackNameUI.text; } set { trackNameUI.text = value; } }
    /// <summary>
    /// Setting the value restarts the level display with animation. Reading it returns the
    /// display's current Level.
    /// </summary>
    public float TrackDifficulty { get { return difficultyLevelUI.Level; } set { difficultyLevelUI.Reset(value, animate: true); } }

    public event Action OnTrackSelected;

    /// <summary>
    /// If there are no subscribers, a click does nothing.
    /// </summary>
    public void OnTrackClicked()
    {
        if (OnTrackSelected != null)
            OnTrackSelected();
    }
}
