using UnityEngine;
using System.Collections;
using System;
using HDJ.Framework;

/// <summary>
/// Drives the speaker's diagram and wave animations and raises the synth play events; which event
/// set it listens to depends on isPresentScreen.
/// </summary>
public class MiniGame_Speaker : MonoBehaviour {
	/// <summary>
	/// Awake subscribes to the ear-trainer and chord events, and Start removes them again when this
	/// is true, listening to the present menu instead; OnDestroy undoes whichever set was kept.
	/// </summary>
	public bool isPresentScreen;

	public UILabel chordName;
	public GameObject chordNameRoot;

	public GameObject speaker;
	public Animation diagramAnimation;
	public Animation waveAnimation;

	private Tablature currentTablature;
	private Sheet currentSheet;

	private float showDotsAfterSec;
	/// <summary>
	/// Seconds StartWaveAnimation waits before playing WaveExplode.
	/// </summary>
	private float waitForWaveAnimation = 0.5f;

	public delegate void OnPlayTabDelegate<T>(T tablature);
	/// <summary>
	/// Static events, so every instance raises them to the same subscribers; PlayAgain checks them
	/// for null before raising.
	/// </summary>
	public static event OnPlayTabDelegate<Tablature> OnPlaySynth_Tablature;	// Tablature
	public static event OnPlayTabDelegate<Sheet> OnPlaySynth_Sheet;			// Sheet

	public delegate void OnPlayDelayTabDelegate(float delay, Tablature tablature);
	public static event OnPlayDelayTabDelegate OnPlaySynthDelay_Tablature;	// Tablature

	public delegate void OnPlayDelaySheetDelegate(float delay, Sheet sheet);
	public static event OnPlayDelaySheetDelegate OnPlaySynthDelay_Sheet;	// Sheet

	void Awake () {
		MiniGame3_EarTrainer.OnChangeTablature += ChangeAnimation;
		MiniGame3_EarTrainer.OnChangeSheet += ChangeAnimation;

		MiniGame3_EarTrainer.OnCorrectAnswer += CorrectAnimation;
		MiniGame3_EarTrainer.OnWrongAnswer += WrongAnimation;

		MiniGameAnimationCaller.OnChangeChord += ChangeChord;
	}

	/// <summary>
	/// Start runs after Awake, so the present screen drops the handlers Awake added here.
	/// </summary>
	void Start() {
		if(isPresentScreen) {
			MiniGamePresentMenu.OnPresentTablature += Present;
			MiniGamePresentMenu.OnPresentSheet += Present;

			MiniGame3_EarTrainer.OnChangeTablature -= ChangeAnimation;
			MiniGame3_EarTrainer.OnChangeSheet -= ChangeAnimation;

			MiniGame3_EarTrainer.OnCorrectAnswer -= CorrectAnimation;
			MiniGame3_EarTrainer.OnWrongAnswer -= WrongAnimation;

			MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
		} else {
			chordNameRoot.SetActive (false);
		}
	}

	void OnDestroy() {
		if(!isPresentScreen) {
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

	private void Present(Tablature tablature) {
		chordName.text = tablature.displayName;

		currentTablature = tablature;

		// Wave Animation
		StartCoroutine (StartWaveAnimation ());
	}

	/// <summary>
	/// When this is not the present screen, the label root is hidden and no text is set.
	/// </summary>
	private void Present(Sheet sheet) {
		if (!isPresentScreen) {
			chordNameRoot.SetActive (false);
		} else {
			chordName.text = sheet.displayName;
		}

		currentSheet = sheet;

		// Wave Animation
		StartCoroutine (StartWaveAnimation ());
	}

	/// <summary>
	/// Present starts this coroutine, so the wave plays waitForWaveAnimation (0.5 s) after each
	/// presentation.
	/// </summary>
	IEnumerator StartWaveAnimation () {
		// Define waiting seconds
		float waitSec = waitForWaveAnimation;
		yield return new WaitForSeconds (waitSec);

		waveAnimation.Play ("WaveExplode");
	}

	void CorrectAnimation() {
	}

	void WrongAnimation() {
		StartCoroutine (AnimationChecker ("Shake"));
	}

	void ChangeAnimation(Tablature tablature) {
		currentTablature = tablature;
		StartCoroutine (AnimationChecker ("Change"));
	}

	void ChangeAnimation(Sheet sheet) {
		currentSheet = sheet;
		StartCoroutine (AnimationChecker ("Change"));
	}

	/// <summary>
	/// Any running diagram clip is stopped, and two end-of-frame waits pass before the named clip
	/// starts.
	/// </summary>
	IEnumerator AnimationChecker(string animationName) {
		// Stop
		if (diagramAnimation.isPlaying) {
			diagramAnimation.Stop ();
		}

		// Delay 1frame for end of frame
		yield return new WaitForEndOfFrame ();

		// Delay 1frame for end of frame
		yield return new WaitForEndOfFrame ();

		// Play
		diagramAnimation.Play (animationName);
	}

	/// <summary>
	/// Re-presents the stored tablature, so the label text is reset and the delayed wave replays.
	/// </summary>
	void ChangeChord() {
		// Update chord diagram
		Present (currentTablature);
	}

	// Speaker Animation
	public void PlayAgain () {
		// Nothing plays while the end menu is open, or while the present menu is open on a speaker
		// that is not the present screen.
		if ((MiniGameMenus.IsPresentMenu && !isPresentScreen) || MiniGameMenus.IsEndMenu)
			return;

		// OnPlaySynth Delegate
		if(!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.PIANO) {
			if (OnPlaySynth_Tablature != null)
				OnPlaySynth_Tablature (currentTablature);
		} else {
			if (OnPlaySynth_Sheet != null)
				OnPlaySynth_Sheet (currentSheet);
		}

		// Unlike Present, the wave here plays at once with no delay.
		waveAnimation.Play ("WaveExplode");
	}
}
