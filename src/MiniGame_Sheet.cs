/*
 * Draws a chord's notes on a staff and animates the staff in response to static events from the
 * chord quiz, chord play and animation-caller components, or, on a present screen, from the
 * present menu. Awake subscribes to the game events, and Start swaps them for the present-menu
 * event when isPresentScreen is set, so OnDestroy removes whichever set matches the flag. Off the
 * present screen, Present first hides the notes and redraws them after a delay through
 * ShowDotsAfterDelay.
 */
using static MiniGame;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniGame_Sheet : MonoBehaviour {

	public bool isPresentScreen;

	public UILabel chordName;
	public GameObject chordNameRoot;

	public GameObject[]clef;

	public GameObject[] ledgerLineTop, ledgerLineDown;

	public UILabel[] notes, extraNotes;

	public Animation[] noteAnimations;
	public Animation diagramAnimation;

	/// <summary>
	/// The last sheet received; ChangeChord and the delayed reveal redraw from it.
	/// </summary>
	MiniGame.SheetNotes currentSheet;

	/// <summary>
	/// Set only by ShowDotsAfterDelay so the next Present call draws the notes instead of
	/// scheduling another delay; Present clears it again.
	/// </summary>
	bool showDotsAnyway;
	float showDotsAfterSec;

	/// <summary>
	/// Maps a lowercase note letter to its staff step, counting up from c.
	/// </summary>
	static readonly Dictionary<string, int> NoteDictionary = new Dictionary<string, int>(7)
	{
		{ "c", 0 },
		{ "d", 1 },
		{ "e", 2 },
		{ "f", 3 },
		{ "g", 4 },
		{ "a", 5 },
		{ "b", 6 }
	};

	void Awake() {
			MiniGame1_ChordQuiz.OnChangeSheet += ChangeAnimation;
			MiniGame1_ChordQuiz.OnCorrectAnswer += CorrectAnimation;
			MiniGame1_ChordQuiz.OnWrongAnswer += WrongAnimation;

			MiniGame4_ChordPlay.OnChangeSheet += ChangeAnimation;
			MiniGame4_ChordPlay.OnCorrectAnswer += CorrectAnimation;

			MiniGameAnimationCaller.OnChangeChord += ChangeChord;
	}

	/// <summary>
	/// Awake has already subscribed to the game events, so a present screen removes them here and
	/// listens to the present menu alone.
	/// </summary>
	private void Start() {
		if (isPresentScreen) {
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

	private void OnDestroy() {
		if (!isPresentScreen) {
			MiniGame1_ChordQuiz.OnChangeSheet -= ChangeAnimation;
			MiniGame1_ChordQuiz.OnCorrectAnswer -= CorrectAnimation;
			MiniGame1_ChordQuiz.OnWrongAnswer -= WrongAnimation;
			MiniGame4_ChordPlay.OnChangeSheet -= ChangeAnimation;
			MiniGame4_ChordPlay.OnCorrectAnswer -= CorrectAnimation;
			MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
		}
		else {
			MiniGamePresentMenu.OnPresentSheet -= Present;
		}
	}

	/// <summary>
	/// Stores the reveal delay and hides every note, ledger line and both clefs; clef must hold at
	/// least two entries.
	/// </summary>
	public void Init(float showDotsAfterSec) {
		this.showDotsAfterSec = showDotsAfterSec;
		for (int i = 0; i < notes.Length; i++)
		{
			notes[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < ledgerLineTop.Length; i++)
			ledgerLineTop[i].SetActive(false);

		for (int i = 0; i < ledgerLineDown.Length; i++)
			ledgerLineDown[i].SetActive(false);

		clef[0].SetActive(false);
		clef[1].SetActive(false);
	}

	void Present(MiniGame.SheetNotes sheet) {
		if (isPresentScreen) {
			if (!gameObject.activeSelf)
				return;
		}
		currentSheet = sheet;

		if (chordNameRoot != null)
			if (MiniGameMain.gameType != MiniGame.Content.Chord_Quiz || isPresentScreen) {
				if (sheet.displayName == " ") {
					chordNameRoot.SetActive(false);
				}
				else {
					chordName.text = sheet.displayName;
					chordNameRoot.SetActive(true);
				}
			}
			else {
					chordNameRoot.SetActive(false);
				}

		int offset = 0;
		// Any clef other than "g" shows clef[1] and shifts every note two steps down.
		if (currentSheet.clef == "g") {
			clef [0].SetActive (true);
			clef [1].SetActive (false);
			offset = 0;
		}
		else {
			clef [0].SetActive (false);
			clef [1].SetActive (true);
			offset = -2;
		}

		// Drawn at once on a present screen or on the delayed second call; otherwise the else
		// branch hides the notes and schedules that call.
		if (showDotsAnyway || isPresentScreen) {
			showDotsAnyway = false;

				int calcNote = 0;
				for (int i = 0; i < notes.Length; i++)
				{
					notes[i].gameObject.SetActive(false);
				}
				for (int i = 0; i < ledgerLineTop.Length; i++)
					ledgerLineTop[i].SetActive(false);

				for (int i = 0; i < ledgerLineDown.Length; i++)
					ledgerLineDown[i].SetActive(false);

				for (int i = 0; i < sheet.notes.Length; i++) {
					if (i >= notes.Length) {
						break;
					}
					var note = sheet.notes[i];

					var noteName = note.name.ToLower();

					int value;
					if (NoteDictionary.TryGetValue(noteName, out value))
					{
						switch (value) {
							case 0:
								calcNote = 0;
								break;
							case 1:
								calcNote = 1;
								break;
							case 2:
								calcNote = 2;
								break;
							case 3:
								calcNote = 3;
								break;
							case 4:
								calcNote = 4;
								break;
							case 5:
								calcNote = 5;
								break;
							case 6:
								calcNote = 6;
								break;
						}
					}

					// Each octave adds seven steps, counted from octave 4 for the g clef and from
					// octave 2 otherwise.
					if (currentSheet.clef=="g")
						calcNote += (note.octave - 4) * 7;
					else
						calcNote += (note.octave - 2) * 7;
					calcNote += offset;

					// Each step is 35 units. Example: e in octave 4 on the g clef gives step 2 and
					// y = -135 + 70 = -65; c in octave 2 on the other clef gives -2 and y = -205.
					notes [i].transform.localPosition = new Vector3 (-200, -135 + (calcNote * 35), 0);
					extraNotes[i].text = note.extra;
					// Any extra text other than a sharp or flat keeps the label's previous
					// position and font size.
					if(note.extra.Contains("#"))
					{
						extraNotes[i].transform.localPosition = new Vector3(-85, -10, 0);
						extraNotes[i].fontSize = 260;
					}
					else if (note.extra.Contains("b"))
					{
						extraNotes[i].transform.localPosition = new Vector3(-85, 5, 0);
						extraNotes[i].fontSize = 290;
					}
						
					// A length not listed here leaves the label's previous text.
					switch (note.length) {
						case 0:
						case 1:
							notes [i].text = "w";
							break;
						case 2:
							notes [i].text = "h";
							break;
						case 4:
							notes [i].text = "q";
							break;
						case 8:
							notes [i].text = "e";
							break;
						case 16:
							notes [i].text = "x";
							break;
						case 32:
							notes [i].text = "w";
							break;
						case 64:
							notes [i].text = "w";
							break;
						case 128:
							notes [i].text = "w";
							break;
					}

					notes [i].gameObject.SetActive (true);

					// Ledger lines accumulate by height and are only cleared at the start of the
					// redraw. Example: y = -205 turns on the first two lower lines; a in octave 5
					// on the g clef, step 12, y = 285, turns on the first upper line.
					if (notes [i].transform.localPosition.y <= -110)
						ledgerLineDown [0].SetActive (true);

					if (notes [i].transform.localPosition.y <= -200)
						ledgerLineDown [1].SetActive (true);

					if (notes [i].transform.localPosition.y <= -270)
						ledgerLineDown [2].SetActive (true);

					if (notes [i].transform.localPosition.y >= 270)
						ledgerLineTop [0].SetActive (true);

					if (notes [i].transform.localPosition.y >= 335)
						ledgerLineTop [1].SetActive (true);

					if (notes [i].transform.localPosition.y >= 405)
						ledgerLineTop [2].SetActive (true);
				}
			}
		else {
			// Cancels a pending reveal so only the latest sheet appears; this also stops any
			// running animation coroutine on this component.
			StopAllCoroutines ();

			for (int i = 0; i < notes.Length; i++)
				notes [i].gameObject.SetActive (false);

			StartCoroutine (ShowDotsAfterDelay ());
		}
	}

	/// <summary>
	/// Indexes notes by animation index, so noteAnimations must not be longer than notes.
	/// </summary>
	void CorrectAnimation() {
		if (MiniGameMain.gameMode != MiniGame.GameMode.Practice) {
			for (int i = 0; i < noteAnimations.Length; i++)
			{
				if (notes[i].gameObject.activeSelf)
					noteAnimations[i].Play("Explode");
			}
		}
	}

	void WrongAnimation() {
		StartCoroutine (AnimationChecker ("Shake"));
	}

	/// <summary>
	/// Stores the sheet without drawing it; ChangeChord later redraws it through Present.
	/// </summary>
	void ChangeAnimation(MiniGame.SheetNotes sheet) {
		currentSheet = sheet;
		StartCoroutine (AnimationChecker ("Change"));
	}

	/// <summary>
	/// Stops a running diagram clip and waits two end-of-frame points before playing the next one.
	/// </summary>
	IEnumerator AnimationChecker(string animationToPlay) {
		if (diagramAnimation.isPlaying) {
			diagramAnimation.Stop ();
		}
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		diagramAnimation.Play (animationToPlay);
	}

	void ChangeChord()
    {
		Present(currentSheet);
    }

	/// <summary>
	/// Waits the delay set by Init, then raises the flag so this Present call draws the notes.
	/// </summary>
	private IEnumerator ShowDotsAfterDelay() {
		yield return new WaitForSeconds(showDotsAfterSec);

		showDotsAnyway = true;
		Present(currentSheet);
	}
}
