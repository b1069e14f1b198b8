/*
 * Loads a song's data through SongDataCache, then shows its chords as a selectable scroll list
 * beside a chord diagram. Initialize stores the song and fills the challenge coloring, then calls
 * Reload. Reload toggles the loading, failed and content faders and subscribes to the load, and
 * the subscription is tied to this component's lifetime. On success the list is keyed by an id
 * derived from each chord's frets, and every selection is mapped back to its chord through that
 * same id.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class SongChords : MonoBehaviour {

    [SerializeField] private Fader loadingIndicator;
    [SerializeField] private Fader loadingFailed;
    [SerializeField] private Fader content;

    [SerializeField] private Image colorCodeOnImage;

    [SerializeField] private ScrollList chordList;
    [SerializeField] private SongChordsDiagramView chordVisualizer;
    [SerializeField] private Text noChordLabel;
    [SerializeField] public ChallengeColoring challengeColoring;

    public SongData SongData { get; private set; }

    private SongData songAndScore;
    private List<ReadonlyFretAction> chordData;

    public void Initialize(SongData songData) {
        SongData = songData;
        challengeColoring.Populate(SongData.WeeklyChallenge);
        Reload();
    }

    public void Reload() {
        // Only the loading indicator is visible while the request runs, and DoOnTerminate hides it
        // after both success and error.
        loadingIndicator.Show();
        loadingFailed.Hide();
        content.Hide();

        SongDataCache
            .Load(SongData)
            .DoOnTerminate(loadingIndicator.Hide)
            .Subscribe(
                HandleExerciseDataLoaded,
                e => {
                    loadingFailed.Show();
                }
            )
            .AddTo(this);
    }

    void HandleExerciseDataLoaded(SongData dataAndScore) {
        songAndScore = dataAndScore;
        content.Show();
        chordData = SongDataUtility.GetChords(songAndScore);
        // A null or empty chord list shows the no-chord label in place of the list, the diagram
        // and the color legend.
        var hasChords = chordData != null && chordData.Count > 0;
        ShowChordObjects(hasChords);

        if (hasChords) {
            chordVisualizer.InitializeDiagram(SongData.Instrument);
            PopulateChordList();
        }
    }

    void ShowChordObjects(bool show) {
        noChordLabel.gameObject.SetActive(!show);
        chordVisualizer.gameObject.SetActive(show);
        chordList.gameObject.SetActive(show);
        colorCodeOnImage.gameObject.SetActive(show);
    }

    void PopulateChordList() {
        var listItems = new Dictionary<string, System.Action>(); // Unique id, action
        var listLabels = new Dictionary<string, string>(); // Unique id, name

        foreach (var exercise in chordData) {
            // Ids come from the fret layout, so two chords with identical frets give the same id,
            // and Dictionary.Add then throws.
            var id = Frets.UniqueIdForFrets(exercise).ToString();
            listItems.Add(id, OnChordClicked);
            listLabels.Add(id, exercise.ChordName);
        }

        chordList.AllowElementSnapping = true;
        chordList.PopulateList(listItems, listItems.Keys.First(), listLabels);
        // Shows the diagram for the initially selected item without waiting for a click.
        OnChordClicked();
    }

    public void OnPlayClicked() {
        SongLoader.PlaySong(SongData);
    }

    public void OnPracticeClicked() {
        SongLoader.PlaySong(SongData, inPracticeMode: true);
    }

    public void OnChordClicked() {
        if (chordList.SelectedItem != null) {
            var selectedId = long.Parse(chordList.SelectedItem);
            // Recomputes UniqueIdForFrets over the loaded chords to find the one whose id matches
            // the selected string.
            var chordData = this.chordData.Find(cho => Frets.UniqueIdForFrets(cho) == selectedId);
            chordVisualizer.ShowChord(chordData, chordData.Fingers.ToArray(), SongDataUtility.GetTuningNotes(songAndScore));
        }
    }
}
