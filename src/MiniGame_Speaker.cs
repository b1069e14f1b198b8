/*
 * Shows a speaker-style diagram: it sets the chord name, runs a wave animation and, in PlayAgain,
 * raises static synth events carrying the current chord shape or sheet. Awake subscribes to the
 * ear-trainer and animation-caller events, and Start swaps them for the present-menu events when
 * isPresentScreen is set, with OnDestroy removing the matching set.
 */
using static MiniGame;
using System.Collections;
using UnityEngine;

public class MiniGame_Speaker : MonoBehaviour {

	public static event MiniGame_Speaker.TempEvent<MiniGame.ChordShape> OnPlaySynth_Tablature;
	public static event MiniGame_Speaker.TempEvent<MiniGame.SheetNotes> OnPlaySynth_Sheet;

	public static event MiniGame_Speaker.TablatureDelayTempEvent OnPlaySynthDelay_Tablature;
	public static event MiniGame_Speaker.SheetDelayTempEvent OnPlaySynthDelay_Sheet;

	public bool isPresentScreen;

	public UILabel chordName;
	public GameObject chordNameRoot;

	public GameObject speaker;

	public Animation diagramAnimation;
	public Animation waveAnimation;

	/// <summary>
	/// Last shape and sheet received; PlayAgain and ChangeChord read them.
	/// </summary>
	MiniGame.ChordShape currentTablature;
	MiniGame.SheetNotes currentSheet;

	float waitForWaveAnimation = 0.5f;
    private float showDotsAfterSec;

    void Awake() {
			MiniGame3_EarTrainer.OnChangeTablature += ChangeAnimation;
			MiniGame3_EarTrainer.OnChangeSheet += ChangeAnimation;
			MiniGame3_EarTrainer.OnCorrectAnswer += CorrectAnimation;
			MiniGame3_EarTrainer.OnWrongAnswer += WrongAnimation;

			MiniGameAnimationCaller.OnChangeChord += ChangeChord;
	}

	void Start () {
		if (isPresentScreen) {
			MiniGamePresentMenu.OnPresentTablature += Present;
			MiniGamePresentMenu.OnPresentSheet += Present;
			MiniGame3_EarTrainer.OnChangeTablature -= ChangeAnimation;
			MiniGame3_EarTrainer.OnChangeSheet -= ChangeAnimation;
			MiniGame3_EarTrainer.OnCorrectAnswer -= CorrectAnimation;
			MiniGame3_EarTrainer.OnWrongAnswer -= WrongAnimation;
			MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
        }
        else
        {
			chordNameRoot.SetActive(false);
        }
    }

	private void OnDestroy()
	{
		if (!isPresentScreen) {
			MiniGame3_EarTrainer.OnChangeTablature -= ChangeAnimation;
			MiniGame3_EarTrainer.OnChangeSheet -= ChangeAnimation;
			MiniGame3_EarTrainer.OnCorrectAnswer -= CorrectAnimation;
			MiniGame3_EarTrainer.OnWrongAnswer -= WrongAnimation;
			MiniGameAnimationCaller.OnChangeChord -= ChangeChord;

		} else {
			MiniGamePresentMenu.OnPresentTablature -= Present;
			MiniGamePresentMenu.OnPresentSheet -= Present;
		}
	}

	/// <summary>
	/// Both Present overloads store the item and start the wave after waitForWaveAnimation seconds.
	/// </summary>
	void Present(MiniGame.ChordShape tablature) {
		chordName.text = tablature.displayName;
		currentTablature = tablature;
		StartCoroutine (StartWaveAnimation ());
	}

	/// <summary>
	/// Only a present screen shows the sheet's name; elsewhere the name root is hidden.
	/// </summary>
	void Present(MiniGame.SheetNotes sheet) {
		if (!isPresentScreen)
			chordNameRoot.SetActive(false);
		else
			chordName.text = sheet.displayName;

		currentSheet = sheet;
		StartCoroutine (StartWaveAnimation ());
	}

	IEnumerator StartWaveAnimation() {
		yield return new WaitForSeconds(waitForWaveAnimation);
		waveAnimation.Play("WaveExplode");
	}

	void CorrectAnimation() {

	}

	void WrongAnimation() {
		StartCoroutine (AnimationChecker ("Shake"));

	}

	void ChangeAnimation(MiniGame.ChordShape tablature) {
		currentTablature = tablature;
		StartCoroutine (AnimationChecker ("Change"));
	}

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

	/// <summary>
	/// Uses the tablature overload, so it sets the label from currentTablature and restarts the
	/// delayed wave.
	/// </summary>
	void ChangeChord()
	{
		Present(currentTablature);
	}

	public void PlayAgain() {
		// Ignored while the end or pause menu is open, and while the present menu is open unless
		// this is the present screen.
		if ( (MiniGameMenus.IsPresentMenu && !isPresentScreen)
			|| MiniGameMenus.IsEndMenu
			|| MiniGameMenus.IsPauseMenu)
			return;

		// Non-sheet games outside the Piano syllabus play the chord shape; all others play the
		// sheet, each only when the event has subscribers.
		if (!MiniGameMain.sheetMiniGame&&MiniGameMain.syllabus!=Instrument.Piano) {
			if (OnPlaySynth_Tablature != null)
					OnPlaySynth_Tablature(currentTablature);
			
		} else {
			if (OnPlaySynth_Sheet != null)
					OnPlaySynth_Sheet(currentSheet);
		}

		// Here the wave plays at once, without the Present delay.
		waveAnimation.Play("WaveExplode");
	}
    /// <summary>
    /// Signatures for the delay events, pairing a time with a chord shape or sheet.
    /// </summary>
    public delegate void TablatureDelayTempEvent(float time, MiniGame.ChordShape tr);
	public delegate void SheetDelayTempEvent(float time, MiniGame.SheetNotes sh);

	public delegate void TempEvent<T>(T t);
}
