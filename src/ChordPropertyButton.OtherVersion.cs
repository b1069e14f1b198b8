/*
 * A selectable chord-property label that, when clicked, reports its stored root pitch, chord kind
 * or bass pitch to the ChordSelectionPopup two levels up its hierarchy, choosing which by its
 * ButtonType. Selection and highlight state drive two colours: the button image takes the Button's
 * pressed or highlighted colour, and the text takes one of three public colours, tweened on
 * highlight changes and set instantly on selection changes. The popup creates these buttons, fills
 * in their properties and deselects sibling buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ChordPropertyButton : MonoBehaviour {
  const float selectionTweenTime = 0.2f;
  string chordButtonString;
  Text text;
  ButtonType type;
  MusicXMLUtils.Structure.KindValue chordKindSelection;
  MusicXMLUtils.Structure.Pitch rootPitchSelection;
  MusicXMLUtils.Structure.Pitch bassPitchSelection;
  bool isSelectedButton = false;
  bool isHighlightedButton = false;

  public Color textNormalColor;
  public Color textSelectedColor;
  public Color textHighlightColor;

  void Awake() {
    // The Text child must be found before isSelected is assigned, because that setter recolours
    // this.text.
    this.text = transform.Find("Text").GetComponent<Text>();
    this.isSelected = false;
    AddEventTriggers();
  }

  public void setText(string text) {
    this.text.text = text;
  }

  public MusicXMLUtils.Structure.KindValue chordKind {
    get { return this.chordKindSelection; }
    set {
      this.chordKindSelection = value;
    }
  }

  public MusicXMLUtils.Structure.Pitch rootPitch {
    get { return this.rootPitchSelection; }
    set {
      this.rootPitchSelection = value;
    }
  }

  public MusicXMLUtils.Structure.Pitch bassPitch {
    get { return this.bassPitchSelection; }
    set {
      this.bassPitchSelection = value;
    }
  }

  public ButtonType buttonType {
    get { return this.type; }
    set {
      this.type = value;
    }
  }

  public string chordButtonText {
    get {
      return this.chordButtonString;
    }
    set {
      this.chordButtonString = value;
      this.text.text = this.chordButtonString;
    }
  }

  #region Click handler

  public void HandleOnClick() {
    // The popup parents each button under a root transform that is its own child, so the
    // grandparent holds the ChordSelectionPopup.
    var chordPopup = transform.parent.parent.GetComponent<ChordSelectionPopup>();

    // Marked selected before notifying the popup, which for root-note and chord-type buttons then
    // deselects the other buttons of that group.
    this.isSelected = true;

    switch (this.type) {
      case ButtonType.ROOT_NOTE:
        chordPopup.SetRootNote(this.rootPitch, this);
        break;

      case ButtonType.CHORD_TYPE:
        chordPopup.SetChordType(this.chordKind, this);
        break;

      case ButtonType.BASS_NOTE:
        chordPopup.SetBassNote(this.bassPitch, this);
        break;
      default:
        break;
    }

    // Closes once a root note and a chord type are both selected; the bass note is not part of the
    // check.
    if (chordPopup.IsAllPropertiesSelected()) {
      chordPopup.ClosePopup();
    }
  }

  #endregion


  public bool isSelected {
    get { return this.isSelectedButton; }
    set {
      this.isSelectedButton = value;
      SetSelectedColor();
      SetHighlightColor(false, false);
    }
  }

  public bool isHighlighted {
    get { return this.isHighlightedButton; }
    set {
      this.isHighlightedButton = value;
      SetHighlightColor(this.isHighlightedButton);
    }
  }

  /// <summary>
  /// sizeDelta is returned as a struct copy, so the width is changed on a local and the whole
  /// vector written back.
  /// </summary>
  public float buttonWidth {
    get {
      return GetComponent<RectTransform>().sizeDelta.x;
    }
    set {
      var rectSize = GetComponent<RectTransform>().sizeDelta;
      rectSize.x = value;
      GetComponent<RectTransform>().sizeDelta = rectSize;
    }
  }

  public int fontSize {
    get {
      return this.text.fontSize;
    }
    set {
      this.text.fontSize = value;
    }
  }

  void SetSelectedColor() {
    if (this.isSelectedButton) {
      GetComponent<Button>().image.color = GetComponent<Button>().colors.pressedColor;
    } else {
      GetComponent<Button>().image.color = GetComponent<Button>().colors.highlightedColor;
    }
  }

  /// <summary>
  /// Selection outranks highlight: a selected button keeps textSelectedColor even while
  /// highlighted, and an unselected, unhighlighted one falls back to textNormalColor.
  /// </summary>
  void SetHighlightColor(bool isHighlighted, bool shouldAnimate = true) {
    Color color;
    if (isHighlighted && !isSelected) {
      color = this.textHighlightColor;
    } else {
      color = this.isSelectedButton ? this.textSelectedColor : this.textNormalColor;
    }

    if (shouldAnimate) {
      ShortcutExtensions46.DOColor(this.text, color, selectionTweenTime);
    } else {
      this.text.color = color;
    }
  }

  void AddEventTriggers() {
    gameObject.AddEventTrigger(EventTriggerType.PointerClick, HandleOnClick);
  }

  public enum ButtonType {
    ROOT_NOTE = 0,
    CHORD_TYPE = 1,
    BASS_NOTE = 2,
  }
}
