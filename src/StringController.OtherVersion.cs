/*
 * Controls one instrument string on a fretboard display: a string image with scaled width, an open
 * or muted marker on the left or right side depending on handedness, and one empty locator object
 * per fret that notes are parented to. InitializeString builds the locators and sets the width
 * from the base width that Awake records, and DestroyString removes the locators. State changes
 * update the marker and the MIDI offset of the sounding note. A static event lets any code report
 * that a string was played.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StringController : MonoBehaviour {
    public int MidiNoteIndex { get; set; }
    public int MidiNoteOffset { get; set; }

    [SerializeField]
    private Image stringImage;

    [SerializeField]
    private Text markerLabelLeft;
    [SerializeField]
    private Text markerLabelRight;

    [SerializeField]
    private GameObject noteContainer;

    public StringAnimator StringUI;

    private List<GameObject> fretList = new List<GameObject>();

    private float baseThickness;
    private float thicknessMultiplier;

    public StringState State;

    public enum StringState {
        Invalid,
        Played,
        Unplayed,
        Pressed,
        Unplayable
    }

    public delegate void StringPlayedHandler(int sampleIndex, int midiNote);

    /// <summary>
    /// The event is static, so handlers hear plays from every instance, and NotifyStringPlayed
    /// skips the call when nothing is subscribed.
    /// </summary>
    public static event StringPlayedHandler OnStringPlayed;

    public static void NotifyStringPlayed(int sampleIndex, int midiNote) {
        if (OnStringPlayed != null) {
            OnStringPlayed(sampleIndex, midiNote);
        }
    }

    private void Awake() {
        if (stringImage != null) {
            baseThickness = stringImage.rectTransform.GetWidth();
        }
    }

    private GameObject CreateFret() {
        var fretObject = new GameObject("FretLocator");
        fretObject.AddComponent<RectTransform>();
        fretObject.SetContainerTransform(noteContainer.transform);
        return fretObject;
    }

    public void InitializeString(float thickness, int totalFrets, int midiNote) {
        // Locators are appended to the list, so a second call without DestroyString leaves extra
        // frets.
        for (int fret = 0; fret < totalFrets; fret++) {
            fretList.Add(CreateFret());
        }

        SetStringThickness(thickness);

        markerLabelLeft.text = string.Empty;
        markerLabelRight.text = string.Empty;
        SetHandSetup();

        MidiNoteIndex = midiNote;
        MidiNoteOffset = 0;

        StringUI.Initialize(this);
    }

    public void DestroyString() {
        SetStringThickness(1);
        if (fretList == null) {
            return;
        }
        for (int fret = 0; fret < fretList.Count; fret++) {
            DestroyImmediate(fretList[fret]);
            fretList[fret] = null;
        }
        fretList.Clear();
    }

    public void SetStringThickness(float newMultiplier) {
        thicknessMultiplier = newMultiplier;
        // The width is the base width recorded in Awake times the multiplier, so a multiplier of 1
        // restores the original.
        stringImage.rectTransform.SetWidth(baseThickness * thicknessMultiplier);
    }

    public void SetHandSetup(bool invalid = false) {
        // Only one side's marker shows, the right one in left-handed mode, and an invalid setup
        // hides both.
        markerLabelLeft.gameObject.SetActive(!PreferencesManager.LeftHandedMode.Value && !invalid);
        markerLabelRight.gameObject.SetActive(PreferencesManager.LeftHandedMode.Value && !invalid);
    }

    public void AddNote(int fretNumber, NoteController note) {
        if (!PreferencesManager.LeftHandedMode.Value) {
            note.transform.SetParent(fretList[fretNumber].transform);
        } else {
            // Left-handed mode mirrors the fret order, e.g. with 20 locators fret 0 goes to index
            // 19.
            note.transform.SetParent(fretList[fretList.Count - 1 - fretNumber].transform);
        }
        note.transform.localPosition = Vector3.zero;
        // The offset is the fret plus one, so fret 0 gives 1, and 0 is the value that every
        // non-pressed state resets to.
        MidiNoteOffset = fretNumber + 1;
        note.MidiNoteOffset = MidiNoteOffset;
    }

    public void SetStringState(StringState state) {
        State = state;
        switch (state) {
        case StringState.Played:
            SetStringMarker(true);
            break;
        case StringState.Unplayed:
            SetStringMarker(false);
            break;
        }
        if (state != StringState.Pressed) {
            MidiNoteOffset = 0;
        }
        // Pressed and Invalid hide the marker, and Pressed is the only state that keeps the note
        // offset.
        SetHandSetup(state == StringState.Pressed || state == StringState.Invalid);
    }

    public void SetStringMarker(bool isPlayed) {
        string marker = isPlayed ? "O" : "X";
        markerLabelLeft.text = marker;
        markerLabelRight.text = marker;
    }
}
