/*
 * Relays quiz input and new-question requests between other mini-game components through static
 * events. Button presses from MiniGameButtons become this class's own correct and wrong events.
 * New-question signals from MiniGameGeneralLogic make the MiniGameNewChord component generate a
 * chord. The class then broadcasts that chord, a matching answer-button set and a delayed synth
 * playback. Init must run before any new-question signal arrives, because it creates the
 * MiniGameNewChord component that those handlers use.
 */
using UnityEngine;

public class MiniGame1_ChordQuiz : MonoBehaviour 
{
    public delegate void OnAnswer_Handler();
    public static event OnAnswer_Handler OnCorrectAnswer;
    public static event OnAnswer_Handler OnWrongAnswer;
    public static event OnAnswer_Handler OnCorrectCircle;
	
    public delegate void OnChange_Handler<T>(T target);
    public static event OnChange_Handler<TablatureNonChallenge> OnChangeTablature;
    public static event OnChange_Handler<SheetMusicNonChallenge> OnChangeSheet;	
	
    public delegate void OnChangeButtons_Handler<T>(T target);
    public static event OnChangeButtons_Handler<ButtonsGenerator> OnChangeButtons;
	
    public delegate void OnPlaySynthDelayTablature_Handler(float delay, TablatureNonChallenge targetTablature);
    public static event OnPlaySynthDelayTablature_Handler OnPlaySynthDelay_Tablature;
	
    public delegate void OnPlaySynthDelaySheet_Handler(float delay, SheetMusicNonChallenge targetSheet);
    public static event OnPlaySynthDelaySheet_Handler OnPlaySynthDelay_Sheet;
	
    public delegate void OnPlaySynth_Handler<T>(T target);
    public static event OnPlaySynth_Handler<TablatureNonChallenge> OnPlaySynth_Tablature;
    public static event OnPlaySynth_Handler<SheetMusicNonChallenge> OnPlaySynth_Sheet;

    public GameObject buttonsGO;
	
	MiniGameGeneralLogic miniGameGeneralLogic;
    MiniGameNewChord miniGameNewChord;

    /// <summary>
    /// The subscriptions are to static events, so they outlive this object; OnDestroy removes the
    /// same five handlers so that a destroyed instance is no longer invoked.
    /// </summary>
    void Awake() {
        MiniGameButtons.OnButtons_PressedCorrect += CorrectAnswer;
        MiniGameButtons.OnButtons_PressedWrong += WrongAnswer;		
		MiniGameGeneralLogic.OnNewTablature += GenerateNewTablature;
		MiniGameGeneralLogic.OnNewSheet += GenerateNewSheet;
		MiniGameGeneralLogic.OnNewLevel += NewLevel;
    }

    void OnDestroy() {
        MiniGameButtons.OnButtons_PressedCorrect -= CorrectAnswer;
        MiniGameButtons.OnButtons_PressedWrong -= WrongAnswer;
		MiniGameGeneralLogic.OnNewTablature -= GenerateNewTablature;
		MiniGameGeneralLogic.OnNewSheet -= GenerateNewSheet;
		MiniGameGeneralLogic.OnNewLevel -= NewLevel;
    }
	
	/// <summary>
	/// Creates the chord generator on this GameObject and the answer-button object. The button
	/// object is parented under the path in StaticVariables.pathBottom, resolved from this
	/// transform's parent.
	/// </summary>
	public void Init(MiniGameGeneralLogic incomingMiniGameGeneralLogic) {
		miniGameGeneralLogic = incomingMiniGameGeneralLogic;
		
        miniGameNewChord = gameObject.AddComponent<MiniGameNewChord>();
        miniGameNewChord.Init(miniGameGeneralLogic);
		
		GameObject buttonsGenGO = null;
		
        buttonsGenGO = Instantiate(buttonsGO) as GameObject;
        buttonsGenGO.transform.parent = transform.Find("../" + StaticVariables.pathBottom).transform;
		
		// Multiplying by 1.0f forces float division. For example, 1024x768 gives 1.333, which
		// falls inside 1.30 to 1.35, so the buttons shrink to 0.85; 1920x1080 gives 1.78 and keeps
		// full scale.
		float ratio = Screen.width / (Screen.height * 1.0f);
		if(ratio > 1.30f && ratio < 1.35f) {
			buttonsGenGO.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
		}
		else {
			buttonsGenGO.transform.localScale = Vector3.one;
		}
		buttonsGenGO.transform.localPosition = Vector3.zero;
	}
	
	void ResetGame() {
		miniGameNewChord.Reset();
	}

    void NewLevel() {
        miniGameNewChord.NewLevel();
    }

    /// <summary>
    /// A correct press raises OnCorrectAnswer and then OnCorrectCircle, each only if it has
    /// subscribers.
    /// </summary>
    void CorrectAnswer() {
		if(OnCorrectAnswer != null) {
			OnCorrectAnswer();
		}
		if(OnCorrectCircle != null) {
			OnCorrectCircle();
		}
    }

    void WrongAnswer() {
		if(OnWrongAnswer != null) {
			OnWrongAnswer();
		}
    }

    /// <summary>
    /// The order matters: the tablature is generated first, so every broadcast below reads the new
    /// CurrentTablature.
    /// </summary>
    void GenerateNewTablature() {
        miniGameNewChord.GenerateNewTablature();
		if(OnChangeTablature != null) {
			OnChangeTablature(miniGameNewChord.CurrentTablature);
		}
        if(OnChangeButtons != null) {
			// In Round mode the buttons use the chord's name and the list of unique names. Every
			// other mode uses displayName and the unique display names.
			if(MiniGameMain.MiniGameMode != MiniGameMode.Round) {
				OnChangeButtons(new ButtonsGenerator(miniGameNewChord.CurrentTablature.displayName, miniGameGeneralLogic.GetListOfUniqueDisplayNamesValue()));
			}
			else {
				OnChangeButtons(new ButtonsGenerator(miniGameNewChord.CurrentTablature.name, miniGameGeneralLogic.GetListOfUniqueNamesValue()));
			}
		}
        if(OnPlaySynthDelay_Tablature != null) {
			// Listeners receive the 0.75 second delay with the tablature and schedule playback
			// themselves.
			OnPlaySynthDelay_Tablature(0.75f, miniGameNewChord.CurrentTablature);	
		}
    }

    /// <summary>
    /// Mirrors GenerateNewTablature for sheet-music questions, using CurrentSheet in place of
    /// CurrentTablature.
    /// </summary>
    void GenerateNewSheet() {
        miniGameNewChord.GenerateNewSheet();
        if(OnChangeSheet != null) {
			OnChangeSheet(miniGameNewChord.CurrentSheet);
		}
        if(OnChangeButtons != null) {
			if(MiniGameMain.MiniGameMode != MiniGameMode.Round) {
				OnChangeButtons(new ButtonsGenerator(miniGameNewChord.CurrentSheet.displayName, miniGameGeneralLogic.GetListOfUniqueDisplayNamesValue()));
			}
			else {
				OnChangeButtons(new ButtonsGenerator(miniGameNewChord.CurrentSheet.name, miniGameGeneralLogic.GetListOfUniqueNamesValue()));
			}
		}
        if(OnPlaySynthDelay_Sheet != null) {
			OnPlaySynthDelay_Sheet(0.75f, miniGameNewChord.CurrentSheet);
		}
    }
}
