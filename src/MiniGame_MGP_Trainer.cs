/*
 * Shows a chord shape as one numbered dot per string, with the chord name above it. When chord
 * play announces a new shape, the shape is stored and after 0.7 seconds handed to
 * MiniGameAnimationCaller; the dots are redrawn when that class raises OnChangeChord. A correct
 * answer outside Practice mode plays each visible dot's clip and hides the name. Either restart
 * button clears the display with an empty shape.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MiniGame_MGP_Trainer : MonoBehaviour {

	public bool isPresentScreen;

	public UILabel chordName;
	public GameObject chordNameRoot;

	public GameObject[] dotsGO;
	public UISprite[] dotsSprite;
	public UILabel[] dotsLabel;

	public Animation[] dotAnimations;
	public MiniGameAnimationCaller miniGameAnimationCaller;

	private MiniGame.ChordShape currentTablature;
	
	private void Awake(){
		MiniGame4_ChordPlay.OnChangeTablature += ChangeAnimation;
		MiniGame4_ChordPlay.OnCorrectAnswer += CorrectAnimation;
		
		MiniGameAnimationCaller.OnChangeChord += ChangeChord;

		MiniGamePauseMenu.OnRestart_Pressed += ForceEmptyChord;
		MiniGameEndMenu.OnRestart_Pressed += ForceEmptyChord;
	}

	void Start(){
		chordNameRoot.SetActive(false);
	}

	void OnDestroy(){
		MiniGame4_ChordPlay.OnChangeTablature -= ChangeAnimation;
		MiniGame4_ChordPlay.OnCorrectAnswer -= CorrectAnimation;
		
		MiniGameAnimationCaller.OnChangeChord -= ChangeChord;

		MiniGamePauseMenu.OnRestart_Pressed -= ForceEmptyChord;
		MiniGameEndMenu.OnRestart_Pressed -= ForceEmptyChord;
	}

	private void CorrectAnimation(){
		if(MiniGameMain.gameMode != MiniGame.GameMode.Practice){

		for(int i = 0; i < dotAnimations.Length; i++){
			// Hidden dots are skipped, so only played strings animate.
			if(dotsGO[i].activeSelf)
				dotAnimations[i].Play("MiniGame_MGP_Trainer");
		}

		StartCoroutine(HideName());
		}
	}

	IEnumerator HideName(){
		yield return new WaitForSeconds(0.2f);

		chordNameRoot.SetActive(false);
	}

	private void WrongAnimation(){
	}

	private void ChangeAnimation(MiniGame.ChordShape tablature){
		currentTablature = tablature;		
		StartCoroutine(NewChord());
	}

	IEnumerator NewChord(){
		yield return new WaitForSeconds(0.7f);

		miniGameAnimationCaller.ChangeChord_CalledFromAnimation();
	}

	private void ChangeChord(){
		Present(currentTablature);
	}

	private void ForceEmptyChord(){
		// A name of one space hides the label in Present, and -1 on all six strings hides every
		// dot.
		currentTablature = new MiniGame.ChordShape(" ", " ", 0, new List<int> {-1,-1,-1,-1,-1,-1}, false, false);
		Present(currentTablature);
	}

	private void Present(MiniGame.ChordShape tablature){
		if(isPresentScreen && !gameObject.activeSelf)
			return;

		currentTablature = tablature;

		// Undoes any dot clip from the last correct answer: stops it, shows the dot and sets its
		// scale back to one.
		for(int i = 0; i < dotsGO.Length; i++){
			dotAnimations[i].Stop();
			dotsGO[i].SetActive(true);
			dotsGO[i].transform.localScale = Vector3.one;
		}

		if(chordNameRoot != null){
			if(tablature.name == " "){
				chordNameRoot.SetActive(false);
			}else{
				chordName.text = tablature.displayName;
				chordNameRoot.SetActive(true);
			}
		}

		// strings must hold at least as many entries as dotsGO, and dotsSprite, dotsLabel and
		// dotAnimations must be at least as long.
		for(int i = 0; i < dotsGO.Length; i++){ // loop through strings of guitar

			int value = tablature.strings[i];
		
			if(value == -1){ // don't play this string
				dotsGO[i].SetActive(false);
			}
			else if(value == 0){
				dotsSprite[i].color = new Color(0.6f, 0.6f, 0.6f, 1f);
				dotsLabel[i].text = "0";
				dotsGO[i].SetActive(true);
			}
			else{ // normal dot
				dotsSprite[i].color = new Color(0.6f, 0.6f, 0.6f, 1f);
				// Frets are labelled relative to firstFret when it is above 1, so value 2 with
				// firstFret 5 is labelled 6.
				if(currentTablature.firstFret > 1)
					dotsLabel[i].text = (value + currentTablature.firstFret - 1).ToString();
				else
					dotsLabel[i].text = value.ToString();
				dotsGO[i].SetActive(true);
			}

		}//end strings
	}
}
