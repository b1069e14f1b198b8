/*
 * Turns the user's stored vocal range and a list of note steps into a MIDI interval and draws one
 * note label per step in the play area. Initialize reads the user range from settings and returns
 * any shown labels to the pool. GetNoteRange stores the range kind, steps and bounds that
 * UpdateNoteRangeLabels later reads, so it must be called first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BreakOutNoteRange : MonoBehaviour {
  public BreakOutNoteLabel NoteRangeLabel;
  public RectTransform NoteLabelPool;

  private int userLowestNote;
  private int userHighestNote;


  private Pool<BreakOutNoteLabel> noteLabelPool;
  private List<BreakOutNoteLabel> noteLabels;
  private int lowestNote;
  private int highestNote;
  private int[] steps;
  private VocalRange rangeFrom;

  private float playAreaHeight;

  /// <summary>
  /// The first call creates the pool and list; later calls only clear the labels.
  /// </summary>
  public void Initialize(float playAreaHeight) {
    this.playAreaHeight = playAreaHeight;
    if (this.noteLabels != null) {
      this.ClearNoteLabels();
    } else {
      this.noteLabelPool = new Pool<BreakOutNoteLabel>(this.GetBreakOutNoteLabel);
      this.noteLabels = new List<BreakOutNoteLabel>();
    }
    this.UpdateRangeFromSettings();
  }

  public void UpdateNoteRangeLabels() {
    var numNotesInRange = this.highestNote - this.lowestNote + 1;
    this.UpdateLabels(numNotesInRange);
  }

  /// <summary>
  /// steps[0] offsets the start and the rest sum to the span. E.g. Middle with user range 48 to 67:
  /// the middle 57.5 truncates to 57, and steps [-2, 1, 1] give 55 to 57. High counts both ends
  /// from the user's highest note, so steps [-1, -2, -2] with highest 67 give 66 and 63. Empty
  /// steps leave both offsets 0.
  /// </summary>
  public void GetNoteRange(VocalRange intervalRange, int[] steps, out int rangeLowestNote, out int rangeHighestNote) {
    this.rangeFrom = intervalRange;
    this.steps = steps;

    int intervalLowestNote;
    int intervalHighestNote;

    var userRangeStepsBottom = 0;
    var userRangeStepsTop = 0;
    if (steps.Length > 0) {
      userRangeStepsBottom = steps[0];
      userRangeStepsTop = steps.Sum() - steps[0];
    }

    switch (intervalRange) {
      case VocalRange.Middle:
        var middleNote = (this.userLowestNote + this.userHighestNote) / 2f;
        intervalLowestNote = (int) middleNote + userRangeStepsBottom;
        intervalHighestNote = intervalLowestNote + userRangeStepsTop;
        break;
      case VocalRange.High:
        intervalHighestNote = this.userHighestNote + userRangeStepsBottom;
        intervalLowestNote = this.userHighestNote + userRangeStepsTop;
        break;
      case VocalRange.Low:
        intervalLowestNote = this.userLowestNote + userRangeStepsBottom;
        intervalHighestNote = this.userLowestNote + userRangeStepsTop;
        break;
      default:
        intervalLowestNote = this.userLowestNote;
        intervalHighestNote = this.userHighestNote;
        break;
    }
    this.lowestNote = rangeLowestNote = intervalLowestNote;
    this.highestNote = rangeHighestNote = intervalHighestNote;
  }

  private void UpdateRangeFromSettings() {
    this.userLowestNote = PrivarenSettings.VoiceLowestMidiValue;
    this.userHighestNote = PrivarenSettings.VoiceHighestMidiValue;
  }

  public void SetRangeManually(int lowest, int highest) {
    this.userLowestNote = lowest;
    this.userHighestNote = highest;
  }

  private void UpdateLabels(int numNotesInRange) {
    this.ClearNoteLabels();
    var heightOfOneLabel = this.playAreaHeight / this.steps.Length;
    var halfHeightOfOneLabel = heightOfOneLabel / 2;

    // Labels start from the highest note for High, else the lowest, add each later step, and High
    // labels are placed from the top down. E.g. a 600 area with 3 steps gives 200 unit labels
    // centred at 100, 300 and 500.
    var note = this.rangeFrom == VocalRange.High ? this.highestNote : this.lowestNote;
    for (var i = 0; i < this.steps.Length; i++) {
      if (i != 0) {
        note += this.steps[i];
      }
      var noteRangeLabel = this.SpawnNoteRangeLabelFromPool(this.noteLabelPool);
      var distanceToEdge = heightOfOneLabel * (i + 1) - halfHeightOfOneLabel;
      var opacity = i % 2 == 0 ? 1f : 0.5f;
      noteRangeLabel.SetNoteName(NoteNames.MidiNoteToNoteName(note));
      noteRangeLabel.SetBackground(opacity, heightOfOneLabel);
      switch (this.rangeFrom) {
        case VocalRange.High:
          noteRangeLabel.SetPosition(this.playAreaHeight - distanceToEdge);
          break;
        default:
          noteRangeLabel.SetPosition(distanceToEdge);
          break;
      }
    }
  }

  private BreakOutNoteLabel GetBreakOutNoteLabel() {
    // Deactivating the template makes its clones start inactive.
    this.NoteRangeLabel.gameObject.SetActive(false);
    var noteLabel = this.NoteLabelPool.InstantiateUGUI(this.NoteRangeLabel);
    noteLabel.gameObject.SetActive(false);
    return noteLabel;
  }

  private BreakOutNoteLabel SpawnNoteRangeLabelFromPool(Pool<BreakOutNoteLabel> pool) {
    var noteLabel = pool.Get();
    this.noteLabels.Add(noteLabel);
    noteLabel.gameObject.SetActive(true);
    return noteLabel;
  }

  private void ClearNoteLabels() {
    // The list is cleared only after the loop so indices stay valid.
    for (var i = 0; i < this.noteLabels.Count; i++) {
      this.noteLabels[i].SetNoteName(string.Empty);
      this.noteLabels[i].gameObject.SetActive(false);
      this.noteLabelPool.Return(this.noteLabels[i]);
    }
    this.noteLabels.Clear();
  }
}
