/*
 * Represents one on-screen piano key. It stores the key's MIDI note and shows its pitch-class
 * name, swaps the up and down graphics when the key is pressed, and paints highlight and fingering
 * tints. Awake caches the RectTransform that every sizing and positioning method reads, so those
 * methods need Awake to have run first. AssignFinger, SetFingerColor, ShowColor and ResetColor
 * write fingerColor, and SetHighlighting and UpdateFingerState read it. UpdateFingerState combines
 * the pressed flag set by SetPressing with fingerIndex, so call it after either of them changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PianoKey : MonoBehaviour
{
 public enum FingerState:int{NotActive=0,ExpectingPress=1,Active=2,Sustained=3,};public enum NoteNaming:int{Sharps=0,Flats=1,SharpsAndFlats=2,};public enum HighlightState:int{None=0,Correct=1,Incorrect=2,};
 public Graphic keyUp;
 public Graphic keyUpGradient;
 public Graphic keyDown;
 public Graphic keyDownGradient;
 public Text noteNameLabel;
 public GameObject middleLabel;
 public Image highlightImage;
 public Image calibrateRightImage;
 public Image calibrateWrongImage;
 public RectTransform KeyRect{get;private set;}
 public int MidiNote{get;private set;}
 public bool pressed{get;private set;}
 /// <summary>
 /// Null means no finger is assigned; UpdateFingerState relies on this to tell an expected or
 /// active press from an idle or sustained key.
 /// </summary>
 public int? fingerIndex;
 public FingerState fingerState{get;private set;}
 public HighlightState highlightState{get;private set;}
 private static Color HighlightIncorrectColor=Color.red;
 private static Color DefaultKeyColor=Color.grey;
 public Color fingerColor{get;set;}
 /// <summary>
 /// Indexed by pitch class, from 0 for C to 11 for B; this combined table puts both spellings of a
 /// black key on two lines.
 /// </summary>
 private static readonly string[]pcKeyNames=new string[]{"C","C#\nDb","D","D#\nEb","E","F","F#\nGb","G","G#\nAb","A","A#\nBb","B"};
 private static readonly string[]pcKeyNamesSharps=new string[]{"C","C#","D","D#","E","F","F#","G","G#","A","A#","B"};
 private static readonly string[]pcKeyNamesFlats=new string[]{"C","Db","D","Eb","E","F","Gb","G","Ab","A","Bb","B"};
 private NoteNaming noteNaming=NoteNaming.SharpsAndFlats;
 void Awake()
 {
  KeyRect= gameObject.GetComponent<RectTransform>();
  // Starts grey until a finger or colour is assigned.
  fingerColor=DefaultKeyColor;
 }
 public float GetKeyPixelWidth()
 {
  return KeyRect.sizeDelta.x;
 }
 public void SetKeyPixelWidth(float width)
 {
  Vector2 size=KeyRect.sizeDelta;
  size.x=width;
  KeyRect.sizeDelta=size;
 }
 public void SetHorizontalPositionInPixels(float x)
 {
  Vector3 position=KeyRect.localPosition;
  position.x=x;
  KeyRect.localPosition=position;
 }
 /// <summary>
 /// Zeroing the vertical offsets puts the top and bottom edges on their anchors, so the key fills
 /// its parent's anchored height.
 /// </summary>
 public void ResetScale()
 {
  KeyRect.localScale=Vector3.one;
  Vector2 offsetMax= KeyRect.offsetMax;
  offsetMax.y=0f;
  KeyRect.offsetMax=offsetMax;
  Vector2 offsetMin= KeyRect.offsetMin;
  offsetMin.y=0f;
  KeyRect.offsetMin=offsetMin;
 }
 public void SetMidiNote(int midiNote)
 {
  MidiNote=midiNote;
  RefreshLabel();
 }
 public void SetNoteNaming(NoteNaming naming)
 {
  noteNaming=naming;
  RefreshLabel();
 }
 public void RefreshLabel()
 {
  string[]names=pcKeyNames;
  if(noteNaming==NoteNaming.Flats)
  {
   names=pcKeyNamesFlats;
  }
  else if(noteNaming==NoteNaming.Sharps)
  {
   names=pcKeyNamesSharps;
  }
  // For example, MIDI note 61 gives 61 % 12 = 1, which shows "C#\nDb" in the default naming, "C#"
  // for Sharps or "Db" for Flats.
  noteNameLabel.text=names[MidiNote%12];
  // MIDI note 60 is middle C.
  if(MidiNote==60)
  {
   middleLabel.SetActive(true);
  }
 }
 public void SetPressing(bool isPressed)
 {
  keyUp.gameObject.SetActive(!isPressed);
  keyDown.gameObject.SetActive(isPressed);
  pressed=isPressed;
 }
 public void SetHighlighting(HighlightState state,bool showCalibration=false)
 {
  switch(state)
  {
  case HighlightState.Correct:
   highlightImage.gameObject.SetActive(true);
   calibrateRightImage.enabled=showCalibration;
   calibrateWrongImage.enabled=false;
   // A correct highlight takes the current finger colour, so set that colour before highlighting.
   highlightImage.color=fingerColor;
   break;
   case HighlightState.Incorrect:
   highlightImage.gameObject.SetActive(true);
   calibrateRightImage.enabled=false;
   calibrateWrongImage.enabled=showCalibration;
   highlightImage.color=HighlightIncorrectColor;
   break;
   // The highlight colour is left unchanged here; only visibility is cleared.
   case HighlightState.None:
   highlightImage.gameObject.SetActive(false);
   calibrateRightImage.enabled=false;
   calibrateWrongImage.enabled=false;
   break;
  }
 }
 public void AssignFinger(int?finger)
 {
  fingerIndex=finger;
  if(finger!=null)
  {
   // The colour is chosen from the finger number modulo 5, so finger 7 gives index 2.
   fingerColor=KeyboardFingerColor.FingeredPianoNoteColor((sbyte)(fingerIndex%5));
  }
 }
 public void SetFingerColor(Color color)
 {
  fingerColor=color;
 }
 public void ShowKeyPress(bool isPressed)
 {
  SetPressing(isPressed);
 }
 public void ShowKeyHighlight(bool highlight,bool correct)
 {
  // Correct is only used when highlight is true; when highlight is false, correct is ignored and
  // the highlight is cleared.
  SetHighlighting(highlight?(correct?HighlightState.Correct:HighlightState.Incorrect):HighlightState.None);
 }
 /// <summary>
 /// Tints the key with the colour (kept as the finger colour, so a correct highlight takes it).
 /// </summary>
 public void ShowColor(Color color)
 {
  fingerColor=color;
  keyUpGradient.color=color;
  keyDownGradient.color=color;
  keyUpGradient.gameObject.SetActive(true);
  keyDownGradient.gameObject.SetActive(true);
 }
 public void HideColor()
 {
  keyUpGradient.gameObject.SetActive(false);
  keyDownGradient.gameObject.SetActive(false);
 }
 public void ResetColor()
 {
  fingerColor=DefaultKeyColor;
 }
 public void UpdateFingerState()
 {
  if(!pressed)
  {
   // Unpressed keys are NotActive without a finger or ExpectingPress with one; pressed keys are
   // Active with a finger or Sustained without one.
   fingerState=fingerIndex==null?(FingerState.NotActive):(FingerState.ExpectingPress);
  }
  else
  {
   fingerState=fingerIndex==null?(FingerState.Sustained):(FingerState.Active);
  }
  if(fingerState==FingerState.NotActive)
  {
   keyUpGradient.gameObject.SetActive(false);
   keyDownGradient.gameObject.SetActive(false);
  }
  else if(fingerState==FingerState.ExpectingPress)
  {
   keyUpGradient.color=fingerColor;
   keyDownGradient.color=fingerColor;
   keyUpGradient.gameObject.SetActive(true);
   keyDownGradient.gameObject.SetActive(true);
  }
  else if(fingerState==FingerState.Active)
  {
   keyUpGradient.color=fingerColor;
   keyDownGradient.color=fingerColor;
   keyUpGradient.gameObject.SetActive(true);
   keyDownGradient.gameObject.SetActive(true);
  }
  else if(fingerState==FingerState.Sustained)
  {
   // Halves red, green and blue but keeps alpha, so (1, 0.8, 0.4) becomes (0.5, 0.4, 0.2) at the
   // same opacity.
   Color dimmed=fingerColor;
   dimmed[0]*=0.5f;
   dimmed[1]*=0.5f;
   dimmed[2]*=0.5f;
   keyUpGradient.color=dimmed;
   keyDownGradient.color=dimmed;
   keyUpGradient.gameObject.SetActive(true);
   keyDownGradient.gameObject.SetActive(true);
  }
 }
}
