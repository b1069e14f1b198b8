/*
 * Draws a chord's notes onto an on-screen piano keyboard of sprites and colours each pressed key
 * by finger. In game screens it listens to the chord quiz, chord play and animation-caller events.
 * A sheet change is stored and the diagram animation is played, but the keys are redrawn only when
 * the animation caller's chord-change event fires. On a present screen, Start swaps those
 * subscriptions for the present menu's event, so Awake must run before Start. OnDestroy removes
 * whichever set remains.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MiniGame_Keyboard : MonoBehaviour {

	public delegate void EventHandler();
	/// <summary>
	/// Raised by Present to report the window it chose: right for the highest window, left for the
	/// two lower ones.
	/// </summary>
	public static event EventHandler OnActivate_Left;
	public static event EventHandler OnActivate_Right;

	/// <summary>
	/// When set, the component follows the present menu instead of the games; see Start.
	/// </summary>
	public bool isPresentScreen;

	public UILabel chordName;
	public GameObject chordNameRoot;
	
	public UISprite[] whiteKeys;
	public UISprite[] whiteKeysHighlight;

	public UISprite[] blackKeys;
	public UISprite[] blackKeysHighlight;
	public GameObject[] middleText;

	public Animation diagramAnimation;

	/// <summary>
	/// Last sheet received; ChangeChord redraws it.
	/// </summary>
	private MiniGame.SheetNotes currentSheet;

	private void Awake(){
		MiniGame1_ChordQuiz.OnChangeSheet += ChangeAnimation;
		MiniGame1_ChordQuiz.OnCorrectAnswer += CorrectAnimation;
		MiniGame1_ChordQuiz.OnWrongAnswer += WrongAnimation;
		
		MiniGame4_ChordPlay.OnChangeSheet += ChangeAnimation;
		MiniGame4_ChordPlay.OnCorrectAnswer += CorrectAnimation;

		MiniGameAnimationCaller.OnChangeChord += ChangeChord;
	}

	void Start(){
		// Awake has already subscribed to the game events, so a present screen removes them here
		// and follows only OnPresentSheet.
		if(isPresentScreen){
			MiniGamePresentMenu.OnPresentSheet += Present;

			MiniGame1_ChordQuiz.OnChangeSheet -= ChangeAnimation;
			MiniGame1_ChordQuiz.OnCorrectAnswer -= CorrectAnimation;
			MiniGame1_ChordQuiz.OnWrongAnswer -= WrongAnimation;

			MiniGame4_ChordPlay.OnChangeSheet -= ChangeAnimation;
			MiniGame4_ChordPlay.OnCorrectAnswer -= CorrectAnimation;
			
			MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
		}

		chordNameRoot.SetActive(false);
		
	}

	/// <summary>
	/// Removes exactly the set of subscriptions that Start left in place.
	/// </summary>
	void OnDestroy(){
		if(!isPresentScreen){
			MiniGame1_ChordQuiz.OnChangeSheet -= ChangeAnimation;
			MiniGame1_ChordQuiz.OnCorrectAnswer -= CorrectAnimation;
			MiniGame1_ChordQuiz.OnWrongAnswer -= WrongAnimation;

			MiniGame4_ChordPlay.OnChangeSheet -= ChangeAnimation;
			MiniGame4_ChordPlay.OnCorrectAnswer -= CorrectAnimation;
			
			MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
		}
		else{
			MiniGamePresentMenu.OnPresentSheet -= Present;
		}
	}

	/// <summary>
	/// Resets every key to the up state with its highlight hidden and the text markers off, then
	/// hides the same three black-key slots as the highest window in Present.
	/// </summary>
	public void Init(){

		foreach(GameObject t in middleText)
			t.SetActive(false);

		foreach(UISprite sprite in whiteKeys){ 
			sprite.spriteName = "pianoKeyWhiteUp";
			sprite.height = 650;
		}

		foreach(UISprite sprite in whiteKeysHighlight){
			sprite.color = Color.white;
			sprite.spriteName = "pianoKeyWhiteDownGradient";
			sprite.height = 630;
			sprite.transform.gameObject.SetActive(false);
		}

		foreach(UISprite sprite in blackKeys)
			sprite.spriteName = "pianoKeyBlackUp";

		foreach(UISprite sprite in blackKeysHighlight){
			sprite.color = Color.white;
			sprite.spriteName = "pianoKeyBlackUpGradient";
			sprite.height = 397;
			sprite.transform.gameObject.SetActive(false);
		}

		foreach(UISprite sprite in blackKeys)
			sprite.gameObject.SetActive(true);

		blackKeys[2].gameObject.SetActive(false);
		blackKeys[6].gameObject.SetActive(false);
		blackKeys[9].gameObject.SetActive(false);
	
	}

	/// <summary>
	/// Redraws the whole keyboard for sheet; an inactive present screen ignores the call.
	/// </summary>
	private void Present(MiniGame.SheetNotes sheet){
		if(isPresentScreen && !gameObject.activeSelf)
			return;

		currentSheet = sheet;
		if(chordNameRoot != null){
			// The chord name is hidden during Chord_Quiz except on the present screen, and a sheet
			// whose name is a single space hides it on any screen.
			if(MiniGameMain.gameType != MiniGame.Content.Chord_Quiz || isPresentScreen){
				if(sheet.name == " "){
					chordNameRoot.SetActive(false);
				}else{
					chordName.text = sheet.displayName;
					chordNameRoot.SetActive(true);
				}
			}
			else
				chordNameRoot.SetActive(false);
		}

		// Clears the previous chord: keys go up, highlights go off and every black-key slot is
		// shown again.
		foreach(UISprite sprite in whiteKeys){ 
			sprite.spriteName = "pianoKeyWhiteUp";
			sprite.height = 650;
		}

		foreach(UISprite sprite in whiteKeysHighlight){
			sprite.color = Color.white;
			sprite.gameObject.SetActive(false);
		}

		foreach(UISprite sprite in blackKeys){
			sprite.spriteName = "pianoKeyBlackUp";
			sprite.gameObject.SetActive(true);
		}

		foreach(UISprite sprite in blackKeysHighlight){
			sprite.gameObject.SetActive(false);
		}

		foreach(GameObject t in middleText)
			t.SetActive(false);

		// addition is the note number of the leftmost drawn key, chosen from the first note. Each
		// window shows its own middleText marker and hides three black-key slots. A first note
		// below 41 leaves addition at 0, with no marker and no slot hidden.
		int addition = 0;
		
		int firstNote = MiniGame.NoteToMidi(sheet.notes[0].name, sheet.notes[0].octave, sheet.notes[0].extra);

		if(firstNote >= 60){
			addition = 60;
			middleText[0].SetActive(true);

			blackKeys[2].gameObject.SetActive(false);
			blackKeys[6].gameObject.SetActive(false);
			blackKeys[9].gameObject.SetActive(false);

			if(OnActivate_Right != null)
				OnActivate_Right();
		}
		else if(firstNote >= 52){
			addition = 52;
			middleText[1].SetActive(true);

			blackKeys[0].gameObject.SetActive(false);
			blackKeys[4].gameObject.SetActive(false);
			blackKeys[7].gameObject.SetActive(false);

			if(OnActivate_Left != null)
				OnActivate_Left();
		}
		else if(firstNote >= 41){
			addition = 41;
			middleText[2].SetActive(true);

			blackKeys[3].gameObject.SetActive(false);
			blackKeys[6].gameObject.SetActive(false);
			blackKeys[10].gameObject.SetActive(false);

			if(OnActivate_Left != null)
				OnActivate_Left();
		}

		// Walks each note number from addition to the last note, tracking the white key and
		// black-key slot under i. lastIsB is true when the previous key was white, so two whites
		// in a row also advance blackCounter: there is one slot per gap between white keys. For
		// white, white, black, white the keys get white 0, white 1 (slot 0 skipped), slot 1, white
		// 2.
		bool isB;
		bool lastIsB = false;
		int whiteCounter = -1;
		int blackCounter = -1;

		int noteCounter = 0; // to highlight

		int lastNote = MiniGame.NoteToMidi(sheet.notes[sheet.notes.Length - 1].name, sheet.notes[sheet.notes.Length - 1].octave, sheet.notes[sheet.notes.Length - 1].extra);
		for(int i = addition; i <= lastNote; i++){
			isB = PianoKeysUI.IsBlackKey(i % 12);

			if(lastIsB && !isB){
				blackCounter++;
			}

			if(isB){			
				blackCounter++;
			}
			else{
				whiteCounter++;
			}
			
			// highlight
			if(i == MiniGame.NoteToMidi(sheet.notes[noteCounter].name, sheet.notes[noteCounter].octave, sheet.notes[noteCounter].extra)){
				// Without fingers every key gets colour index 0. With fewer than five fingers each
				// note uses its finger number minus one, so finger 3 gives index 2. With five or
				// more, every note uses index 4.
				if(sheet.fingers == null || sheet.fingers.Length == 0)
					ColorKey(isB, isB ? blackCounter : whiteCounter, KeyboardFingerColor.FingeredPianoNoteColor(0));
				else
					ColorKey(isB, isB ? blackCounter : whiteCounter, sheet.fingers.Length < 5 ? KeyboardFingerColor.FingeredPianoNoteColor((sbyte)(sheet.fingers[noteCounter] - 1)) : KeyboardFingerColor.FingeredPianoNoteColor(4)); // other
				noteCounter++;
			}
				
			lastIsB = !isB;
		}

	}

	/// <summary>
	/// Presses one key: it sets the down sprite, shortens a white key from 650 to 630 and shows its
	/// highlight in the given colour. index is the counter from Present.
	/// </summary>
	private void ColorKey(bool isBlackKey, int index, Color _color){
		if(isBlackKey){
			blackKeys[index].spriteName = "pianoKeyBlackDown";
			blackKeysHighlight[index].gameObject.SetActive(true);
			blackKeysHighlight[index].color = _color;
		}
		else{
			whiteKeys[index].spriteName = "pianoKeyWhiteDown";
			whiteKeys[index].height = 630;

			whiteKeysHighlight[index].gameObject.SetActive(true);
			whiteKeysHighlight[index].color = _color;
		}

	}

	private void CorrectAnimation(){

	}

	private void WrongAnimation(){
		StartCoroutine(AnimationChecker("Shake"));
	}

	/// <summary>
	/// Only stores the sheet and starts the Change clip; the keys are redrawn later by ChangeChord.
	/// </summary>
	private void ChangeAnimation(MiniGame.SheetNotes sheet){
		currentSheet = sheet;
		StartCoroutine(AnimationChecker("Change"));
	}

	/// <summary>
	/// Stops any running clip, waits for two end-of-frame points, then plays the named clip.
	/// </summary>
	IEnumerator AnimationChecker(string animationName){
		if(diagramAnimation.isPlaying)
			diagramAnimation.Stop();
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		diagramAnimation.Play(animationName);
	}

	/// <summary>
	/// Runs on MiniGameAnimationCaller.OnChangeChord to draw the stored sheet.
	/// </summary>
	private void ChangeChord(){
		Present(currentSheet);
	}

}
