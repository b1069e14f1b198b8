/*
 * Builds and runs a chord picker for a tab event: SetInstrument lays out root-note and chord-kind
 * buttons for guitar or ukulele from the ChordPropertyButton prefab, and each button click calls
 * back into SetRootNote, SetChordType or SetBassNote, which write through parentTabEvent.
 * SetPreSelectedChord marks the buttons matching an existing chord, and IsAllPropertiesSelected
 * lets a clicked button close the popup once root and kind are chosen. A background click instead
 * fills missing harmony values with defaults before closing. Awake must run before SetInstrument,
 * since it creates the button lists and reads the prefab size used for layout.
 */
using System.Collections.Generic;
using UnityEngine;
using MusicXMLUtils;
using MusicXMLUtils.Structure;

public class ChordSelectionPopup : PropertySelectionPopup {
  public ChordPropertyButton chordPropertyButtonPrefab;
  float buttonWidth;
  float buttonHeight;
  Vector2 buttonRectSize;
  Transform rootNoteButtonRoot;
  Transform chordTypeButtonRoot;
  string chordTypeName;
  List<ChordPropertyButton> rootNoteSelectionButtons; // For all the root notes
  List<ChordPropertyButton> chordTypeSelectionButtons; // For all the chord types

  #region Constants

  // Set to 0 to attach buttonRects
  float buttonMargin = 10;

  #endregion

  void Awake() {
    this.rootNoteButtonRoot = transform.Find("RootNoteButtonRoot");
    this.chordTypeButtonRoot = transform.Find("ChordTypeButtonRoot");

    this.rootNoteSelectionButtons = new List<ChordPropertyButton>();
    this.chordTypeSelectionButtons = new List<ChordPropertyButton>();

    // The prefab size is the grid step for all layout: with a height of 40, row j (0, -1, -2, ...)
    // sits at j * 40 - buttonMargin, so the fourth row lands at -3 * 40 - 10 = -130.
    this.buttonRectSize = this.chordPropertyButtonPrefab.GetComponent<RectTransform>().sizeDelta;

    AddEventTriggers();
  }

  #region Popup interface implementation

  /// <summary>
  /// Bass throws NotSupportedException, and any instrument other than Bass, Guitar or Ukulele gets
  /// the guitar layout.
  /// </summary>
  public void SetInstrument(Instrument instrument) {
    switch (instrument) {
      case Instrument.Bass:
        throw new System.NotSupportedException("ChordSelectionPopup is not supported on bass.");
      case Instrument.Guitar:
        AddGuitarNoteSelectionButtons();
        break;
      case Instrument.Ukulele:
        AddUkuleleNoteSelectionButtons();
        break;
      default:
        AddGuitarNoteSelectionButtons();
        break;
    }
  }

  #endregion

  #region Public functions

  /// <summary>
  /// Other root-note buttons are deselected only when a source button is given, so a call from code
  /// leaves button state untouched. The bass note is then reset to the new root, and the chord
  /// colours are reapplied last, after both pitches are set.
  /// </summary>
  public void SetRootNote(Pitch rootNote, ChordPropertyButton source = null) {
    if (source != null) {
      foreach (var button in rootNoteSelectionButtons) {
        if (!button.Equals(source)) {
          button.isSelected = false;
        }
      }
    }

    this.parentTabEvent.RootPitch = rootNote;
    // When the root note is modified, bass note must
    // also be modified to root note
    SetBassNote(rootNote, null);

    // Set Chord colors after the Selection
    this.parentTabEvent.ApplyChordColors(true);
  }

  /// <summary>
  /// Same deselection rule as SetRootNote, but no bass reset or colour update follows.
  /// </summary>
  public void SetChordType(MusicXMLUtils.Structure.KindValue chordKind, ChordPropertyButton source = null) {
    if (source != null) {
      foreach (var button in chordTypeSelectionButtons) {
        if (!button.Equals(source)) {
          button.isSelected = false;
        }
      }
    }

    this.parentTabEvent.ChordType = chordKind;
  }

  /// <summary>
  /// source is not used here, so no button state changes.
  /// </summary>
  public void SetBassNote(Pitch bassNote, ChordPropertyButton source = null) {
    this.parentTabEvent.BassPitch = bassNote;
  }

  /// <summary>
  /// Function to determine if all the chord properties are selected or not.
  /// </summary>
  /// <returns><c>true</c>, if chord properties are selected, <c>false</c> otherwise.</returns>
  public bool IsAllPropertiesSelected() {
    var rootNoteSelected = IsRootNoteSelected();
    var chordTypeSelected = IsChordTypeSelected();

    return rootNoteSelected && chordTypeSelected;
  }

  /// <summary>
  /// Only marks matching buttons as selected; none are deselected, see SetSelectedChord.
  /// </summary>
  public void SetPreSelectedChord(EditorTabEvent tabEvent) {
    SetSelectedChord(tabEvent.RootPitch, tabEvent.ChordType);
  }

  public void EnsureChordProperties() {
    // Fills gaps in the harmony stored on the grandparent tab event's frets: a kind of none
    // becomes major, and a null root or bass becomes a default Pitch. Existing values are written
    // back unchanged.
    var harmony = this.parentTabEvent.parentTabEvent.Frets.Harmony;

    // Ensure a root note
    var rootNote = harmony.RootPitch;
    var bassNote = harmony.BassPitch;
    var chordKind = harmony.ChordType;

    if (chordKind == MusicXMLUtils.Structure.KindValue.none) {
      chordKind = MusicXMLUtils.Structure.KindValue.major;
    }

    if (rootNote == null)
      rootNote = new Pitch();

    if (bassNote == null) {
      bassNote = new Pitch();
    }

    harmony.RootPitch = rootNote;
    harmony.BassPitch = bassNote;
    harmony.ChordType = chordKind;
  }

  #endregion


  #region Custom methods

  void AddEventTriggers() {
    gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandleBackgroundClick);
  }

  /// <summary>
  /// Two columns: natural notes C to B in column 0, one row each, and five altered pitches in a
  /// second column offset by the button width plus margin and 15 units lower; with a width of 60
  /// that column sits at x = 70. Rows -2 and -6 of the second column stay empty, beside E and B.
  /// </summary>
  void AddUkuleleNoteSelectionButtons() {
    // x and y coordinates of all the root notes
    System.Func<float, float> yF = delegate (float j) { return j * buttonRectSize.y - buttonMargin; };

    AddRootNoteSelectionButton(new Pitch(Step.C, 4), 0, yF(0.0f));
    AddRootNoteSelectionButton(new Pitch(Step.D, 4), 0, yF(-1.0f));
    AddRootNoteSelectionButton(new Pitch(Step.E, 4), 0, yF(-2.0f));
    AddRootNoteSelectionButton(new Pitch(Step.F, 4), 0, yF(-3.0f));
    AddRootNoteSelectionButton(new Pitch(Step.G, 4), 0, yF(-4.0f));
    AddRootNoteSelectionButton(new Pitch(Step.A, 4), 0, yF(-5.0f));
    AddRootNoteSelectionButton(new Pitch(Step.B, 4), 0, yF(-6.0f));

    // Add Flat/sharp names
    var xPosFlatSharp = buttonRectSize.x + buttonMargin;
    System.Func<float, float> yPosFlatSharpF = delegate (float j) { return j * buttonRectSize.y - buttonMargin - 15f; };

    AddRootNoteSelectionButton(new Pitch(Step.C, 4, 1), xPosFlatSharp, yPosFlatSharpF(0.0f));
    AddRootNoteSelectionButton(new Pitch(Step.E, 4, -1), xPosFlatSharp, yPosFlatSharpF(-1.0f));
    AddRootNoteSelectionButton(new Pitch(Step.F, 4, 1), xPosFlatSharp, yPosFlatSharpF(-3.0f));
    AddRootNoteSelectionButton(new Pitch(Step.G, 4, 1), xPosFlatSharp, yPosFlatSharpF(-4.0f));
    AddRootNoteSelectionButton(new Pitch(Step.B, 4, -1), xPosFlatSharp, yPosFlatSharpF(-5.0f));

    AddChordKindSelectionButtons();
  }

  /// <summary>
  /// Same layout as the ukulele version, but the root pitches come from octaves 2 and 3 rather than
  /// 4; SetSelectedChord compares pitch class indices, so the octave does not affect preselection.
  /// </summary>
  void AddGuitarNoteSelectionButtons() {
    // x and y coordinates of all the root notes
    System.Func<float, float> yF = delegate (float j) { return j * buttonRectSize.y - buttonMargin; };

    AddRootNoteSelectionButton(new Pitch(Step.C, 3), 0, yF(0.0f));
    AddRootNoteSelectionButton(new Pitch(Step.D, 3), 0, yF(-1.0f));
    AddRootNoteSelectionButton(new Pitch(Step.E, 2), 0, yF(-2.0f));
    AddRootNoteSelectionButton(new Pitch(Step.F, 2), 0, yF(-3.0f));
    AddRootNoteSelectionButton(new Pitch(Step.G, 2), 0, yF(-4.0f));
    AddRootNoteSelectionButton(new Pitch(Step.A, 2), 0, yF(-5.0f));
    AddRootNoteSelectionButton(new Pitch(Step.B, 2), 0, yF(-6.0f));

    // Add Flat/sharp names
    var xPosFlatSharp = buttonRectSize.x + buttonMargin;
    System.Func<float, float> yPosFlatSharpF = delegate (float j) { return j * buttonRectSize.y - buttonMargin - 15f; };

    AddRootNoteSelectionButton(new Pitch(Step.C, 3, 1), xPosFlatSharp, yPosFlatSharpF(0.0f));
    AddRootNoteSelectionButton(new Pitch(Step.E, 3, -1), xPosFlatSharp, yPosFlatSharpF(-1.0f));
    AddRootNoteSelectionButton(new Pitch(Step.F, 2, 1), xPosFlatSharp, yPosFlatSharpF(-3.0f));
    AddRootNoteSelectionButton(new Pitch(Step.G, 2, 1), xPosFlatSharp, yPosFlatSharpF(-4.0f));
    AddRootNoteSelectionButton(new Pitch(Step.B, 2, -1), xPosFlatSharp, yPosFlatSharpF(-5.0f));

    AddChordKindSelectionButton("major", MusicXMLUtils.Structure.KindValue.major, 0, 0 * buttonRectSize.y - buttonMargin);
    AddChordKindSelectionButton("minor", MusicXMLUtils.Structure.KindValue.minor, 0, -1f * buttonRectSize.y - buttonMargin);
    AddChordKindSelectionButton("5", MusicXMLUtils.Structure.KindValue.power, 0, -2f * buttonRectSize.y - buttonMargin);

    AddChordKindSelectionButtons();
  }

  /// <summary>
  /// Six kinds in one column, rows 0 to -5; the label is only display text, and the KindValue is
  /// what SetChordType receives when the button is clicked.
  /// </summary>
  void AddChordKindSelectionButtons() {
    // x and y coordinates of all the chord kinds
    // First column
    AddChordKindSelectionButton("major", MusicXMLUtils.Structure.KindValue.major, 0, 0 * buttonRectSize.y - buttonMargin);
    AddChordKindSelectionButton("minor", MusicXMLUtils.Structure.KindValue.minor, 0, -1f * buttonRectSize.y - buttonMargin);
    AddChordKindSelectionButton("5", MusicXMLUtils.Structure.KindValue.power, 0, -2f * buttonRectSize.y - buttonMargin);

    // Add new chord kinds
    AddChordKindSelectionButton("maj7", KindValue.majorSeventh, 0, -3f * buttonRectSize.y - buttonMargin);
    AddChordKindSelectionButton("m7", KindValue.minorSeventh, 0, -4f * buttonRectSize.y - buttonMargin);
    AddChordKindSelectionButton("7", KindValue.dominant, 0, -5f * buttonRectSize.y - buttonMargin);
  }

  /// <summary>
  /// A null root replaces both values with a default Pitch and major, discarding the given kind.
  /// Root buttons are compared by GetPitchClassIndex rather than by object, so the stored pitch
  /// need not be a button's own instance; existing selections are not cleared here.
  /// </summary>
  void SetSelectedChord(Pitch rootPitch, MusicXMLUtils.Structure.KindValue kind) {
    var savedRootPitch = rootPitch;
    var savedKind = kind;

    if (rootPitch == null) {
      savedRootPitch = new Pitch();
      savedKind = KindValue.major;
    }

    foreach (var rootNoteButton in rootNoteSelectionButtons) {
      if (savedRootPitch.GetPitchClassIndex() == rootNoteButton.rootPitch.GetPitchClassIndex()) {
        rootNoteButton.isSelected = true;
      }
    }

    foreach (var chordKindButton in chordTypeSelectionButtons) {
      if (savedKind == chordKindButton.chordKind) {
        chordKindButton.isSelected = true;
      }
    }
  }

  /// <summary>
  /// Returns true as soon as one chord-kind button is selected; an empty list gives false.
  /// </summary>
  bool IsChordTypeSelected() {
    var isChordTypeSelected = false;

    foreach (var button in chordTypeSelectionButtons) {
      if (button.isSelected) {
        isChordTypeSelected = true;
        break;
      }
    }
    return isChordTypeSelected;
  }

  bool IsRootNoteSelected() {
    var isRootSelected = false;

    foreach (var button in rootNoteSelectionButtons) {
      if (button.isSelected) {
        isRootSelected = true;
        break;
      }
    }
    return isRootSelected;
  }

  void AddRootNoteSelectionButton(Pitch pitch,
                                  float xPosition = 0, float yPosition = 0,
                                  string displayName = null) {
    var button = Instantiate(chordPropertyButtonPrefab);
    button.transform.SetParent(rootNoteButtonRoot);
    // Reparenting with SetParent keeps the world transform, which can leave a non-unit local scale
    // under a scaled parent, so the scale is reset to one.
    button.transform.localScale = Vector3.one;
    button.transform.localPosition = new Vector3(xPosition, yPosition);
    // A null or empty displayName falls back to pitch.GetNoteName(false).
    button.chordButtonText = string.IsNullOrEmpty(displayName) ? pitch.GetNoteName(false) : displayName;
    button.buttonType = ChordPropertyButton.ButtonType.ROOT_NOTE;
    button.rootPitch = pitch;
    rootNoteSelectionButtons.Add(button);
  }

  void AddChordKindSelectionButton(string name, MusicXMLUtils.Structure.KindValue chordKind,
                                   float xPosition = 0, float yPosition = 0) {
    var button = Instantiate(chordPropertyButtonPrefab);
    button.transform.SetParent(chordTypeButtonRoot);
    button.transform.localScale = Vector3.one;
    button.transform.localPosition = new Vector3(xPosition, yPosition);
    // Overrides the prefab's font size and width, so chord-kind buttons can differ in size from
    // root-note buttons, whose size comes only from the prefab.
    button.fontSize = 20;
    button.buttonWidth = 150;
    button.chordButtonText = name;
    button.buttonType = ChordPropertyButton.ButtonType.CHORD_TYPE;
    button.chordKind = chordKind;
    this.chordTypeSelectionButtons.Add(button);
  }

  /// <summary>
  /// Closing by background click still leaves a root, a bass and a kind on the harmony, whereas a
  /// button closes the popup only after root and kind have been selected.
  /// </summary>
  void HandleBackgroundClick() {
    EnsureChordProperties();

    ClosePopup();
  }

  #endregion
}
