/*
 * Runs the shared flow of a mini-game scene. Init builds the HUD, the instrument or quiz view and
 * one game component from the static MiniGameMain settings, then ResetGame clears the counters and
 * calls NewChord. Game components report each result through their static events to CorrectAnswer
 * or WrongAnswer, which update the counters and raise score, combo, timer and sound events.
 * NewChord then decides, per game mode, whether to end the run, start a level through NewLevel, or
 * ask for the next item. Present screens opened by NewLevel call NewChord again when they close,
 * and components read the shared level, counters and name lists back through the getters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using static MiniGame;

public class MiniGameGeneralLogic : MonoBehaviour {
	/// <summary>
	/// Events without data, raised to HUD and screen listeners. All events here are static, so they
	/// outlive any instance, and every raise below is guarded by a null check because an event with
	/// no handlers is null.
	/// </summary>
	public delegate void GameAction();
    public static event GameAction OnTimer_Reset;
    public static event GameAction OnTimer_Stop;
	public static event GameAction OnTimer_Increase;
	public static event GameAction OnTimer_Decrease;
    public static event GameAction OnCombo_Reset;
    public static event GameAction OnCombo_Add;
	public static event GameAction OnScore_Reset;
    public static event GameAction OnScore_Add;
    public static event GameAction OnNewLevel;
    public static event GameAction OnNewTablature;
    public static event GameAction OnNewSheet;
    public static event GameAction OnNewQuiz;
    public static event ScreenAction OnShowEndScreen;
    public static event ScreenAction OnShowPresent_Empty;
    public static event PresentAction<MiniGame.TutorialInfo> OnShowPresent_Text;
    public static event PresentAction<List<MiniGame.ChordShape>> OnShowPresent_Tablature;
	public static event PresentAction<List<MiniGame.SheetNotes>> OnShowPresent_Sheet;
	public static event ValueAction<MiniGame.AudioCue> OnEffectsPlay;
    public static event ValueAction<int> OnSetMaxScore;
    /// <summary>
    /// ScreenAction has the same shape as GameAction. PresentAction and ValueAction are generic
    /// one-argument delegates used for payloads such as item lists, audio cues and the maximum
    /// score.
    /// </summary>
    public delegate void ScreenAction();
    public delegate void PresentAction<T>(T value);
    public delegate void ValueAction<T>(T value);

    /// <summary>
    /// Prefabs set in the inspector. Init instantiates only the subset that fits the current
    /// content type, instrument and flags; the rest stay unused for that session.
    /// </summary>
    public GameObject timerGO;
    public GameObject scoreGO;
    public GameObject comboGO;
    public GameObject correctGO;
    public GameObject handsGO;
    public GameObject handGO;
    public GameObject centerGuitarGO;
    public GameObject centerUkuleleGO;
    public GameObject centerBassGO;
    public GameObject centerMGPGuitarGO;
	public GameObject arrowMGPGO;
    public GameObject centerKeyboardGO;
	public GameObject centerSheetGO;
    public GameObject centerTapGuitarGO;
    public GameObject centerTapUkuleleGO;
    public GameObject centerTapBassGO;
    public GameObject centerSpeakerGO;
    public GameObject centerQuizGO;
    public GameObject miniGame1GO;
    public GameObject miniGame2GO;
    public GameObject miniGame3GO;
	public GameObject miniGame4GO;
    public GameObject miniGame8GO;

    /// <summary>
    /// Cached in Init. Many settings are static members of MiniGameMain, while the item lists,
    /// counts and endScreenConditions live on its instance.
    /// </summary>
    MiniGameMain miniGameMain;
	/// <summary>
	/// amountOfCorrectAnswersInRow is the streak that triggers a Combo level-up at 3.
	/// amountOfChordPresentedAlready is the length of the prefix of the tablature or sheet list
	/// that counts as introduced; in Combo it limits what components receive.
	/// </summary>
	int amountOfCorrectAnswers, amountOfWrongAnswers, amountOfCorrectAnswersInRow, 
            amountOfChordPresentedAlready;
    /// <summary>
    /// -1 means no level has started yet. NewLevel increments before use, so the first level is 0,
    /// and several checks use -1 to detect the very first NewChord call.
    /// </summary>
    int level = -1;
    /// <summary>
    /// Both lists are rebuilt by NewLevel as deduplicated copies that keep first-occurrence order.
    /// The getters return these same instances, so components see each rebuild.
    /// </summary>
    List<string> listOfUniqueNames = new List<string>();
    List<string> listOfUniqueDisplayNames = new List<string>();

	/// <summary>
	/// Subscribes before Start runs, so handlers are already in place when Init creates the game
	/// components that raise these events.
	/// </summary>
	void Awake(){
        MiniGameTimer.OnMGTimer_Zero_Screen += TimeIsZero;
        MiniGamePauseMenu.OnRestart_Pressed += ResetGame;
        MiniGameEndMenu.OnRestart_Pressed += ResetGame;

        MiniGamePresentMenu.OnHidePresentScreen += NewChord;

        MiniGame1_ChordQuiz.OnCorrectAnswer += CorrectAnswer;
        MiniGame1_ChordQuiz.OnWrongAnswer += WrongAnswer;

        MiniGame2_TapChord.OnCorrectAnswer += CorrectAnswer;
        MiniGame2_TapChord.OnWrongAnswer += WrongAnswer;

        MiniGame3_EarTrainer.OnCorrectAnswer += CorrectAnswer;
        MiniGame3_EarTrainer.OnWrongAnswer += WrongAnswer;

        // In Practice, the next button counts as a correct answer in place of MiniGame4's own
        // event. OnDestroy repeats this test, so gameMode must not change in between, or the
        // unsubscribe targets the other event.
        if (MiniGameMain.gameMode != MiniGame.GameMode.Practice)
        {
            MiniGame4_ChordPlay.OnCorrectAnswer += CorrectAnswer;
        }
        else
        {
            MiniGameNextButton.OnPressed += CorrectAnswer;
        }

        MiniGame8_QuestionQuiz.OnCorrectAnswer += CorrectAnswer;
        MiniGame8_QuestionQuiz.OnWrongAnswer += WrongAnswer;
	}

	/// <summary>
	/// Removes each handler added in Awake. The events are static, so without this they would keep
	/// calling into this destroyed object.
	/// </summary>
	void OnDestroy(){
        MiniGameTimer.OnMGTimer_Zero_Screen -= TimeIsZero;
        MiniGamePauseMenu.OnRestart_Pressed -= ResetGame;
        MiniGameEndMenu.OnRestart_Pressed -= ResetGame;

        MiniGamePresentMenu.OnHidePresentScreen -= NewChord;

        MiniGame1_ChordQuiz.OnCorrectAnswer -= CorrectAnswer;
        MiniGame1_ChordQuiz.OnWrongAnswer -= WrongAnswer;

        MiniGame2_TapChord.OnCorrectAnswer -= CorrectAnswer;
        MiniGame2_TapChord.OnWrongAnswer -= WrongAnswer;

        MiniGame3_EarTrainer.OnCorrectAnswer -= CorrectAnswer;
        MiniGame3_EarTrainer.OnWrongAnswer -= WrongAnswer;

        if (MiniGameMain.gameMode != MiniGame.GameMode.Practice)
        {
            MiniGame4_ChordPlay.OnCorrectAnswer -= CorrectAnswer;
        }
        else
        {
            MiniGameNextButton.OnPressed -= CorrectAnswer;
        }

        MiniGame8_QuestionQuiz.OnCorrectAnswer -= CorrectAnswer;
        MiniGame8_QuestionQuiz.OnWrongAnswer -= WrongAnswer;
	}

	void Start () {
		Init ();
	}

	/// <summary>
	/// Resolves the parent by a hierarchy path under this object. If the path does not exist, Find
	/// returns null and reading .transform throws.
	/// </summary>
	GameObject Instantiator(GameObject prefab, string path, Vector3 position, float scale = 1){
		Transform parent = transform.Find (path).transform;

		return Instantiator (prefab, parent, position, scale);
	}

    /// <summary>
    /// Sets the parent first so that the uniform scale and the position apply in the parent's local
    /// space.
    /// </summary>
    GameObject Instantiator(GameObject prefab, Transform path, Vector3 position, float scale = 1)
    {
        GameObject tempGO = Instantiate(prefab) as GameObject;
        tempGO.transform.parent = path;
        tempGO.transform.localScale = new Vector3(scale, scale, scale);
        tempGO.transform.localPosition = position;

        return tempGO;
	}

	/// <summary>
	/// Builds the scene in this order: score, timer (only when time is limited), combo counter or
	/// MGP arrow, correct-answer indicator, then the center view and game component for the content
	/// type. ResetGame comes last so every listener exists before the first reset and item events
	/// fire.
	/// </summary>
	void Init(){
		miniGameMain = MiniGameMain.Instance;
		GameObject tempGO = null;

		tempGO = Instantiator (scoreGO, MiniGame.pathLeftTop, Vector3.zero);

		if (!miniGameMain.unlimitedTime) {
			tempGO = Instantiator (timerGO, MiniGame.pathRightTop, Vector3.zero);
			tempGO.GetComponent<MiniGameTimer> ().Init (miniGameMain.maxSeconds, miniGameMain.plusSeconds, miniGameMain.minusSeconds);
		}

		// The combo counter takes precedence; the arrow is added only outside Combo mode and when
		// mgpArrow is set.
		if (MiniGameMain.gameMode == MiniGame.GameMode.Combo) {
			Instantiator (comboGO, MiniGame.pathRight, Vector3.zero);
		} else if (MiniGameMain.mgpArrow) {
			Instantiator (arrowMGPGO, MiniGame.pathRight, Vector3.zero);
        }

        if (!MiniGameMain.GameplayGame)
        {
            Instantiator(correctGO, MiniGame.pathCenter, Vector3.zero);
        }

        // A content type outside these five cases gets only the HUD and no game component, but
        // ResetGame still runs.
        switch (MiniGameMain.gameType) {
		case MiniGame.Content.Chord_Quiz:
			// The sheet view takes precedence over the syllabus. A piano syllabus with
			// sheetMiniGame set shows the sheet, not the keyboard. The fretboard branch scales
			// only the guitar to 0.9.
			if (!MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano) {
				if (MiniGameMain.syllabus == Instrument.Guitar) {
					tempGO = Instantiator (centerGuitarGO, MiniGame.pathTop, new Vector3 (0, -650f, 0), 0.9f);
					tempGO.GetComponent<MiniGame_Fretboard> ().Init (miniGameMain.showDotsAfterSec);
				} else if (MiniGameMain.syllabus == Instrument.Ukulele) {
					tempGO = Instantiator (centerUkuleleGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
					tempGO.GetComponent<MiniGame_Fretboard> ().Init (miniGameMain.showDotsAfterSec);
				} else if (MiniGameMain.syllabus == Instrument.Bass){
					tempGO = Instantiator (centerBassGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
					tempGO.GetComponent<MiniGame_Fretboard> ().Init (miniGameMain.showDotsAfterSec);
				}

                // The finger-color hand hint is added only in the fretted-instrument branch, and
                // it is added even when the syllabus matched none of the three fretboards.
                if (!MiniGameMain.disableColorsForFingers) {
					Instantiator (handGO, MiniGame.pathRightBottom, new Vector3 (-120, 120, 0));
				}
			} else if (MiniGameMain.sheetMiniGame) {
				tempGO = Instantiator (centerSheetGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
				tempGO.GetComponent<MiniGame_Sheet> ().Init (miniGameMain.showDotsAfterSec);
			} else if (MiniGameMain.syllabus == Instrument.Piano) {
				tempGO = Instantiator (centerKeyboardGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
				tempGO.GetComponent<MiniGame_Keyboard> ().Init ();
				tempGO = Instantiator (handsGO, MiniGame.pathRightBottom, new Vector3 (-150, 130, 0));
			}

			// Init(this) gives the component this instance, through which it reads the getters at
			// the end of the class.
			tempGO = Instantiator (miniGame1GO, transform, Vector3.zero);
			tempGO.GetComponent<MiniGame1_ChordQuiz> ().Init (this);

			break;
		case MiniGame.Content.Chord_Tap:
			if (MiniGameMain.syllabus == Instrument.Guitar) {
				tempGO = Instantiator (centerTapGuitarGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
			} else if (MiniGameMain.syllabus == Instrument.Ukulele) {
				tempGO = Instantiator (centerTapUkuleleGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
			} else if (MiniGameMain.syllabus == Instrument.Bass){
				tempGO = Instantiator (centerTapBassGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
			}

			tempGO = Instantiator (miniGame2GO, transform, Vector3.zero);
			tempGO.GetComponent<MiniGame2_TapChord> ().Init (this);

			break;
		case MiniGame.Content.Chord_Hearing:

			tempGO = Instantiator (centerSpeakerGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));

			tempGO = Instantiator (miniGame3GO, transform, Vector3.zero);
			tempGO.GetComponent<MiniGame3_EarTrainer> ().Init (this);

			break;
		case MiniGame.Content.Chord_Play:
			// Same layout as Chord_Quiz, with two differences: showInstrumentAndSheet also selects
			// the sheet view, and the MGP guitar view gets no Init call and so no dots delay.
			if (!MiniGameMain.sheetMiniGame && !MiniGameMain.showInstrumentAndSheet && MiniGameMain.syllabus != Instrument.Piano) {
				if (MiniGameMain.syllabus == Instrument.Guitar) {
					if (!MiniGameMain.mgpView) {
						tempGO = Instantiator (centerGuitarGO, MiniGame.pathTop, new Vector3 (0, -650f, 0), 0.9f);
						tempGO.GetComponent<MiniGame_Fretboard> ().Init (miniGameMain.showDotsAfterSec);
					} else {
						tempGO = Instantiator (centerMGPGuitarGO, MiniGame.pathTop, new Vector3 (0, -650f, 0), 0.9f);
					}
				} else if (MiniGameMain.syllabus == Instrument.Ukulele) {
					tempGO = Instantiator (centerUkuleleGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
					tempGO.GetComponent<MiniGame_Fretboard> ().Init (miniGameMain.showDotsAfterSec);
				} else if (MiniGameMain.syllabus == Instrument.Bass){
					tempGO = Instantiator (centerBassGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
					tempGO.GetComponent<MiniGame_Fretboard> ().Init (miniGameMain.showDotsAfterSec);
				}

                if (!MiniGameMain.disableColorsForFingers) {
					Instantiator (handGO, MiniGame.pathRightBottom, new Vector3 (-120, 120, 0));
				}
			} else if (MiniGameMain.sheetMiniGame || MiniGameMain.showInstrumentAndSheet) {
				tempGO = Instantiator (centerSheetGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
				tempGO.GetComponent<MiniGame_Sheet> ().Init (miniGameMain.showDotsAfterSec);
			} else if (MiniGameMain.syllabus == Instrument.Piano) {
				tempGO = Instantiator (centerKeyboardGO, MiniGame.pathTop, new Vector3 (0, -650f, 0));
				tempGO.GetComponent<MiniGame_Keyboard> ().Init ();
				tempGO = Instantiator (handsGO, MiniGame.pathRightBottom, new Vector3 (-150, 130, 0));
			}

			tempGO = Instantiator (miniGame4GO, transform, Vector3.zero);
			tempGO.GetComponent<MiniGame4_ChordPlay> ().Init (this);

			break;
        case MiniGame.Content.Question_Quiz:

            tempGO = Instantiator(centerQuizGO, MiniGame.pathTop, new Vector3(0, -650f, 0));

            tempGO = Instantiator(miniGame8GO, transform, Vector3.zero);
            tempGO.GetComponent<MiniGame8_QuestionQuiz>().Init(this);

            break;
		}

        ResetGame();
    }

    /// <summary>
    /// Runs from Init and from both restart buttons. The maximum score is set only for Quiz, Once
    /// and Practice: a timesToPlayInOnceAndPractice value below 1 means use the list size. For
    /// example, 0 with 8 tablatures gives 8, while 5 gives 5. Round sets its maximum per level in
    /// WaitBeforePresent_Round, and Combo sets none.
    /// </summary>
    void ResetGame()
    {
        level = -1;

		amountOfCorrectAnswers = 0;
        amountOfWrongAnswers = 0;
        amountOfCorrectAnswersInRow = 0;

        MiniGameMain.Instance.endScreenConditions.reachedEnd = false;
        MiniGameMain.Instance.endScreenConditions.correctAnswers = 0;
        MiniGameMain.Instance.endScreenConditions.wrongAnswers    = 0;
        MiniGameMain.Instance.endScreenConditions.currentTime    = 1;

        if (OnTimer_Reset != null)
            OnTimer_Reset();
        if (OnCombo_Reset != null)
            OnCombo_Reset();

        if (MiniGameMain.gameType == MiniGame.Content.Question_Quiz)
        { //QUIZ
            if (OnSetMaxScore != null)
                OnSetMaxScore(miniGameMain.listOfQuiz.Count);
        }
        else if (MiniGameMain.gameMode == MiniGame.GameMode.Once || MiniGameMain.gameMode == MiniGame.GameMode.Practice)
        { //ALL OTHER
            if (OnSetMaxScore != null) {
                if (!MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano) {
                    if (miniGameMain.timesToPlayInOnceAndPractice < 1) {
                        OnSetMaxScore (miniGameMain.listOfTablatures.Count);
                    } else {
                        OnSetMaxScore (miniGameMain.timesToPlayInOnceAndPractice);
                    }
                } else {
                    if (miniGameMain.timesToPlayInOnceAndPractice < 1) {
                        OnSetMaxScore (miniGameMain.listOfSheets.Count);
                    } else {
                        OnSetMaxScore (miniGameMain.timesToPlayInOnceAndPractice);
                    }
                }
			}
		}

        if (OnScore_Reset != null)
            OnScore_Reset();

        // Without an opening present screen, the whole list counts as presented, so in Combo
        // GetListOfTablaturesParameter returns the full list. In Combo with the screen, the count
        // starts one short because NewLevel increments before presenting. For example, 3 becomes 2
        // here and 3 after the first NewLevel, so the first three items are shown. Once and
        // Practice with the screen set it in NewChord.
        if (!miniGameMain.showPresentScreenInBeginning)
        {
            if (!MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano)
            {
                amountOfChordPresentedAlready = miniGameMain.listOfTablatures.Count;
            }
            else
            {
                amountOfChordPresentedAlready = miniGameMain.listOfSheets.Count;
            }
        }
        else if (MiniGameMain.gameMode == MiniGame.GameMode.Combo)
        {
            amountOfChordPresentedAlready = miniGameMain.amountOfChordsToPresentInBeggining - 1;
        }

        // With level back at -1, this call starts level 0.
        NewChord();
	}

	/// <summary>
	/// Each path either returns early, after scheduling the end or after a NewLevel that opens a
	/// present screen (whose closing calls NewChord again), or falls through to the item request at
	/// the bottom. Answer handlers call it after counting, so counts already include the latest
	/// answer.
	/// </summary>
	void NewChord(){
		switch (MiniGameMain.gameMode) {
		case MiniGame.GameMode.Combo:

            if (miniGameMain.showPresentScreenInBeginning) {

                // This is the first call after a reset. It returns to wait for the present screen.
                // After that, every third correct answer in a row resets the streak, adds a level
                // and raises the timer increase.
                if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0 && level == -1) {
                    NewLevel();
                    return;
                } else if (amountOfCorrectAnswersInRow == 3) {
                    amountOfCorrectAnswersInRow = 0;
                    NewLevel();
                    if (OnTimer_Increase != null)
                        OnTimer_Increase();
                    return;
                }
            } else {

                // Without present screens, NewLevel only rebuilds the name lists, so the flow
                // continues to the item request instead of returning.
                if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0) {
                    NewLevel();
                } else if (amountOfCorrectAnswersInRow == 3) {
                    amountOfCorrectAnswersInRow = 0;
                    NewLevel();
                    if (OnTimer_Increase != null)
                        OnTimer_Increase();
                }
			}
			break;
		case MiniGame.GameMode.Practice:
		case MiniGame.GameMode.Once:
			if (miniGameMain.showPresentScreenInBeginning) {
                // On the first call, the presented count is set just before NewLevel. Afterwards,
                // the end test uses the list size when timesToPlayInOnceAndPractice is below 1,
                // and that number otherwise. For example, with 8 tablatures the 8th correct answer
                // sets reachedEnd and schedules the end screen.
                if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0 && level == -1) {
                    amountOfChordPresentedAlready = miniGameMain.amountOfChordsToPresentInBeggining - 1;
                    NewLevel();
                    return;
                } else if (miniGameMain.timesToPlayInOnceAndPractice < 1) {
                    if (amountOfCorrectAnswers >= GetListOfTablaturesParameter().Count &&
                        !MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano) {

                        miniGameMain.endScreenConditions.reachedEnd = true;
                        StartCoroutine(WaitBeforeEnd());
                        return;
                    } else if (amountOfCorrectAnswers >= GetListOfSheetsParameter().Count &&
                        (MiniGameMain.sheetMiniGame || MiniGameMain.syllabus == Instrument.Piano)) {

                        miniGameMain.endScreenConditions.reachedEnd = true;
                        StartCoroutine(WaitBeforeEnd());
                        return;
                    }
				} else {
                    if (amountOfCorrectAnswers >= miniGameMain.timesToPlayInOnceAndPractice) {
                        miniGameMain.endScreenConditions.reachedEnd = true;
                        StartCoroutine(WaitBeforeEnd());
                        return;
                    }
				}
			} else if (MiniGameMain.gameType == MiniGame.Content.Question_Quiz) {
				// The quiz ends once the correct answers reach the question count; wrong answers
				// do not count towards this.
				if (amountOfCorrectAnswers >= GetListOfQuizParameter().Count) {
					miniGameMain.endScreenConditions.reachedEnd = true;
					StartCoroutine(WaitBeforeEnd());
					return;
				}

				if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0) {
					NewLevel();
				}
			} else {
				// Same end tests as the present-screen branch, without the first-call setup. The
				// first call here starts the level and then continues to request an item.
				if (miniGameMain.timesToPlayInOnceAndPractice < 1) {
					if (amountOfCorrectAnswers >= GetListOfTablaturesParameter().Count &&
						!MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano) {

						miniGameMain.endScreenConditions.reachedEnd = true;
						StartCoroutine(WaitBeforeEnd());
						return;
					} else if (amountOfCorrectAnswers >= GetListOfSheetsParameter().Count &&
						(MiniGameMain.sheetMiniGame || MiniGameMain.syllabus == Instrument.Piano)) {

						miniGameMain.endScreenConditions.reachedEnd = true;
						StartCoroutine(WaitBeforeEnd());
						return;
					}
				} else {
					if (amountOfCorrectAnswers >= miniGameMain.timesToPlayInOnceAndPractice) {
                        miniGameMain.endScreenConditions.reachedEnd = true;
                        StartCoroutine(WaitBeforeEnd());
                        return;
                    }
				}

                if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0) {
                    NewLevel();
                }
            }
            break;
		case MiniGame.GameMode.Round:
			// The round target is its times value, or, when times is 0, its number of chord names.
			// For example, a round with times 0 and 4 names advances after the 4th correct answer.
			// NewLevel resets the count per round, and each level change returns to wait for the
			// round's present screen.
			if (level == -1) {
				NewLevel ();
				return;
			} else if (miniGameMain.listOfRounds [level].times != 0) {
				if (amountOfCorrectAnswers >= GetListOfRoundsParameter() [level].times) {
					NewLevel ();
					return;
				}
			} else {
				if (amountOfCorrectAnswers >= GetListOfRoundsParameter () [level].chordNames.Count) {
					NewLevel ();
					return;
				}
			}
			break;
		default:
			Debug.Log ("Unsupported mode! " + MiniGameMain.gameMode);
            break;
		}

        // Exactly one request event is raised, chosen by content: quiz, tablature for fretted
        // non-sheet play, sheet otherwise.
        if (MiniGameMain.gameType == MiniGame.Content.Question_Quiz)
        {
            if (OnNewQuiz != null)
                OnNewQuiz();
        }
        else if (!MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano)
        {
            if (OnNewTablature != null)
                OnNewTablature();
        }
        else
        {
            if (OnNewSheet != null)
                OnNewSheet();
		}
	}

	/// <summary>
	/// Raises OnNewLevel before the mode-specific work, so listeners see the level already
	/// incremented.
	/// </summary>
	void NewLevel(){
		level++;

		if (OnNewLevel != null)
			OnNewLevel ();

		switch (MiniGameMain.gameMode) {
		case MiniGame.GameMode.Combo:
			// Rebuilt on every level even though listOfNames is not changed here, so the list
			// tracks whatever MiniGameMain holds at that moment.
			listOfUniqueNames.Clear ();
			foreach (string word in miniGameMain.listOfNames) {
				if (!listOfUniqueNames.Contains (word))
					listOfUniqueNames.Add (word);
			}

			if (MiniGameMain.gameType == MiniGame.Content.Chord_Quiz || MiniGameMain.gameType == MiniGame.Content.Chord_Hearing) {
				listOfUniqueDisplayNames.Clear ();
				foreach (string word in miniGameMain.listOfDisplayNames) {
					if (!listOfUniqueDisplayNames.Contains (word))
						listOfUniqueDisplayNames.Add (word);
				}
			}

			// Adds one more item to the presented prefix while any remain. On level 0 with no
			// answers it presents the whole prefix; on later levels it presents only the newly
			// added item after a delay. Once the list is exhausted, it calls NewChord directly,
			// which falls through to the item request because the streak was just reset.
			if (miniGameMain.showPresentScreenInBeginning) {
				if ((miniGameMain.listOfTablatures.Count > amountOfChordPresentedAlready &&
					    !MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano) ||
				    (miniGameMain.listOfSheets.Count > amountOfChordPresentedAlready &&
					    (MiniGameMain.sheetMiniGame || MiniGameMain.syllabus == Instrument.Piano))) {

					amountOfChordPresentedAlready++;
					if (OnShowPresent_Tablature != null || OnShowPresent_Sheet != null) {
						if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0 && level == 0) {
							if (!MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano) {
								List<MiniGame.ChordShape> tablaturesToPresent = new List<MiniGame.ChordShape>();
								tablaturesToPresent.AddRange (miniGameMain.listOfTablatures);
								// Keeps only the first amountOfChordPresentedAlready entries. For
								// example, with 10 tablatures and 3 presented, 7 are removed from
								// index 3.
								tablaturesToPresent.RemoveRange (amountOfChordPresentedAlready, miniGameMain.listOfTablatures.Count - amountOfChordPresentedAlready);

								// For each skip name, removes one matching entry from the list
								// about to be shown, so skipped items are never presented.
								for(int i = 0; i < miniGameMain.listOfSkip.Count; i++){
									tablaturesToPresent.Remove (
										tablaturesToPresent.Find(
											delegate(MiniGame.ChordShape bk) { return bk.name == miniGameMain.listOfSkip[i]; }
										)
									);
								}

								OnShowPresent_Tablature (tablaturesToPresent);
							} else {
								List<MiniGame.SheetNotes> sheetsToPresent = new List<MiniGame.SheetNotes>();
								sheetsToPresent.AddRange (miniGameMain.listOfSheets);
								sheetsToPresent.RemoveRange (amountOfChordPresentedAlready, miniGameMain.listOfSheets.Count - amountOfChordPresentedAlready);

								for(int i = 0; i < miniGameMain.listOfSkip.Count; i++){
									sheetsToPresent.Remove (
										sheetsToPresent.Find(
											delegate(MiniGame.SheetNotes bk) { return bk.name == miniGameMain.listOfSkip[i]; }
										)
									);
								}

								OnShowPresent_Sheet (sheetsToPresent);
							}
						} else {
							StartCoroutine (WaitBeforePresent_Combo ());
						}

						// Raised right after the present call or the scheduling of the delayed
						// present, before the coroutine has run.
						if (OnShowPresent_Empty != null)
							OnShowPresent_Empty ();
					}
				} else {
					NewChord ();
				}
			}
			break;
		case MiniGame.GameMode.Practice:
		case MiniGame.GameMode.Once:
			listOfUniqueNames.Clear ();
			foreach (string word in miniGameMain.listOfNames) {
				if (!listOfUniqueNames.Contains (word))
					listOfUniqueNames.Add (word);
			}

			if (MiniGameMain.gameType == MiniGame.Content.Chord_Quiz || MiniGameMain.gameType == MiniGame.Content.Chord_Hearing) {
				listOfUniqueDisplayNames.Clear ();
				foreach (string word in miniGameMain.listOfDisplayNames) {
					if (!listOfUniqueDisplayNames.Contains (word))
						listOfUniqueDisplayNames.Add (word);
				}
			}

			// Unlike Combo, only level 0 with no answers presents, and then it presents the whole
			// list minus skip names, since Once and Practice introduce everything at the start.
			if (miniGameMain.showPresentScreenInBeginning) {
				if (OnShowPresent_Tablature != null || OnShowPresent_Sheet != null) {
					if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0 && level == 0) {
						if (!MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano) {
							List<MiniGame.ChordShape> tablaturesToPresent = new List<MiniGame.ChordShape>();
							tablaturesToPresent.AddRange (miniGameMain.listOfTablatures);

							for(int i = 0; i < miniGameMain.listOfSkip.Count; i++){
								tablaturesToPresent.Remove (
									tablaturesToPresent.Find(
										delegate(MiniGame.ChordShape bk) { return bk.name == miniGameMain.listOfSkip[i]; }
									)
								);
							}

							OnShowPresent_Tablature (tablaturesToPresent);
						} else {
							List<MiniGame.SheetNotes> sheetsToPresent = new List<MiniGame.SheetNotes>();
							sheetsToPresent.AddRange (miniGameMain.listOfSheets);

							for(int i = 0; i < miniGameMain.listOfSkip.Count; i++){
								sheetsToPresent.Remove (
									sheetsToPresent.Find(
										delegate(MiniGame.SheetNotes bk) { return bk.name == miniGameMain.listOfSkip[i]; }
									)
								);
							}

							OnShowPresent_Sheet (sheetsToPresent);
						}
					}

					if (OnShowPresent_Empty != null)
						OnShowPresent_Empty ();
				}
			}
			break;
		case MiniGame.GameMode.Round:
			// Resets the correct count so each round's target is measured from zero. Passing the
			// last round sets reachedEnd and schedules the end screen instead.
			amountOfCorrectAnswers = 0;
			if (level >= miniGameMain.listOfRounds.Count) {
				miniGameMain.endScreenConditions.reachedEnd = true;
                StartCoroutine(WaitBeforeEnd());
			} else {
				if (level == 0) {
					// The first round presents with no delay; later rounds wait 0.75 s after the
					// answer that finished the previous round.
					StartCoroutine (WaitBeforePresent_Round (0.0f));
				} else {
					StartCoroutine (WaitBeforePresent_Round (0.75f));
				}

				listOfUniqueNames.Clear ();
				foreach (string word in miniGameMain.listOfRounds[level].chordNames) {
					if (!listOfUniqueNames.Contains (word))
						listOfUniqueNames.Add (word);
				}
			}
			break;
		default:
			Debug.Log ("Unsupported mode! " + MiniGameMain.gameMode);
            break;
		}
	}

	/// <summary>
	/// Presents only the item NewLevel just added to the prefix, at index count-1. For example, a
	/// count of 4 presents index 3. The skip filter may leave the list empty.
	/// </summary>
	IEnumerator WaitBeforePresent_Combo(){
		yield return new WaitForSeconds (0.75f);
		if (!MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano) {
			List<MiniGame.ChordShape> tablaturesToPresent = new List<MiniGame.ChordShape> ();
			tablaturesToPresent.Add(miniGameMain.listOfTablatures [amountOfChordPresentedAlready-1]);

			for(int i = 0; i < miniGameMain.listOfSkip.Count; i++){
				tablaturesToPresent.Remove (
					tablaturesToPresent.Find(
						delegate(MiniGame.ChordShape bk) { return bk.name == miniGameMain.listOfSkip[i]; }
					)
				);
			}

			if (OnShowPresent_Tablature != null)
				OnShowPresent_Tablature (tablaturesToPresent);
		} else {
			List<MiniGame.SheetNotes> sheetsToPresent = new List<MiniGame.SheetNotes> ();
			sheetsToPresent.Add(miniGameMain.listOfSheets [amountOfChordPresentedAlready-1]);

			for(int i = 0; i < miniGameMain.listOfSkip.Count; i++){
				sheetsToPresent.Remove (
					sheetsToPresent.Find(
						delegate(MiniGame.SheetNotes bk) { return bk.name == miniGameMain.listOfSkip[i]; }
					)
				);
			}

			if (OnShowPresent_Sheet != null)
				OnShowPresent_Sheet (sheetsToPresent);
		}
	}

    /// <summary>
    /// Presents the single item at index amountOfChordPresentedAlready after 0.75 s, filtered by
    /// the skip names like the other present paths.
    /// </summary>
    IEnumerator WaitBeforePresent_Once()
    {
        yield return new WaitForSeconds(0.75f);

        if (!MiniGameMain.sheetMiniGame && MiniGameMain.syllabus != Instrument.Piano)
        {
            List<MiniGame.ChordShape> tablaturesToPresent = new List<MiniGame.ChordShape>();
            tablaturesToPresent.Add(miniGameMain.listOfTablatures[amountOfChordPresentedAlready]);

            for (int i = 0; i < miniGameMain.listOfSkip.Count; i++)
            {
                tablaturesToPresent.Remove(
                    tablaturesToPresent.Find(
                        delegate (MiniGame.ChordShape bk)
                        { return bk.name == miniGameMain.listOfSkip[i]; }
                    )
                );
            }

            if (OnShowPresent_Tablature != null)
                OnShowPresent_Tablature(tablaturesToPresent);
        }
        else
        {
            List<MiniGame.SheetNotes> sheetsToPresent = new List<MiniGame.SheetNotes>();
            sheetsToPresent.Add(miniGameMain.listOfSheets[amountOfChordPresentedAlready]);

            for (int i = 0; i < miniGameMain.listOfSkip.Count; i++)
            {
                sheetsToPresent.Remove(
                    sheetsToPresent.Find(
                        delegate (MiniGame.SheetNotes bk)
                        { return bk.name == miniGameMain.listOfSkip[i]; }
                    )
                );
            }

            if (OnShowPresent_Sheet != null)
                OnShowPresent_Sheet(sheetsToPresent);
        }
    }

    /// <summary>
    /// The score is reset only when OnSetMaxScore has handlers. The level is read after the wait,
    /// so it still refers to the round NewLevel just started, because nothing increments it until
    /// the present screen closes.
    /// </summary>
    IEnumerator WaitBeforePresent_Round(float sec){
		yield return new WaitForSeconds (sec);
		if (OnSetMaxScore != null) {
			if (miniGameMain.listOfRounds [level].times != 0) {
				OnSetMaxScore (miniGameMain.listOfRounds [level].times);
			} else {
				OnSetMaxScore (miniGameMain.listOfRounds [level].chordNames.Count);
			}

			if (OnScore_Reset != null) {
				OnScore_Reset ();
			}
		}

		if (OnShowPresent_Text != null)
            OnShowPresent_Text (new MiniGame.TutorialInfo (miniGameMain.listOfRounds [level].title, miniGameMain.listOfRounds [level].text,
			    miniGameMain.listOfRounds [level].videoLink));

		if (OnShowPresent_Empty != null)
			OnShowPresent_Empty ();
	}

	/// <summary>
	/// Waits 0.75 s after the final answer is counted, then shows the end screen.
	/// </summary>
	IEnumerator WaitBeforeEnd()
	{
        yield return new WaitForSeconds (0.75f);
        ShowEndScreen ();
	}

	/// <summary>
	/// Static, so the end screen can be raised without a reference to this instance.
	/// </summary>
	public static void ShowEndScreen(){
        if (OnShowEndScreen != null)
			OnShowEndScreen ();
	}

    /// <summary>
    /// Marks the run as not completed before showing the end screen, unlike the content-finished
    /// paths that set reachedEnd to true.
    /// </summary>
    void TimeIsZero()
    {
        MiniGameMain.Instance.endScreenConditions.reachedEnd = false;
        ShowEndScreen();
    }

    /// <summary>
    /// Counts the answer and extends the streak, raises score, combo and (except Chord_Tap) the
    /// correct sound, then asks NewChord for the next step. In every mode except Once,
    /// correctAnswers is copied into the end conditions; Once records wrongAnswers instead.
    /// </summary>
    public void CorrectAnswer()
    {
        amountOfCorrectAnswers++;
        amountOfCorrectAnswersInRow++;

        if (MiniGameMain.gameMode != MiniGame.GameMode.Once)
            MiniGameMain.Instance.endScreenConditions.correctAnswers = amountOfCorrectAnswers;

        if (OnScore_Add != null)
            OnScore_Add();
        if (OnCombo_Add != null)
            OnCombo_Add();

        if (MiniGameMain.gameType != MiniGame.Content.Chord_Tap) {

            if (OnEffectsPlay != null)
                OnEffectsPlay(new MiniGame.AudioCue(MiniGame.AudioFile.CorrectAnswer, 0));
		}

		NewChord();
    }

    /// <summary>
    /// A wrong answer breaks the streak, resets the combo and lowers the timer. Only Chord_Tap
    /// moves on, after 1 s; the other games keep the current item, and NewChord is not called.
    /// </summary>
    public void WrongAnswer()
    {
        amountOfWrongAnswers++;
        amountOfCorrectAnswersInRow = 0;

        if (MiniGameMain.gameMode == MiniGame.GameMode.Once)
            MiniGameMain.Instance.endScreenConditions.wrongAnswers = amountOfWrongAnswers;

        if (OnCombo_Reset != null)
            OnCombo_Reset();
        if (OnTimer_Decrease != null)
            OnTimer_Decrease();

        if (OnEffectsPlay != null)
            OnEffectsPlay(new MiniGame.AudioCue(MiniGame.AudioFile.WrongAnswer, 0));

        if (MiniGameMain.gameType == MiniGame.Content.Chord_Tap)
            StartCoroutine(NewChordInSec());
    }

    IEnumerator NewChordInSec()
    {
        yield return new WaitForSeconds(1);

        NewChord();
    }

	/// <summary>
	/// Returns the raw setting; a value below 1 means the list size is used, as in ResetGame and
	/// NewChord.
	/// </summary>
	public int GetAmountOfTimes (){
		return miniGameMain.timesToPlayInOnceAndPractice;
	}

	/// <summary>
	/// In Combo, returns a new list holding only the presented prefix, so components pick from
	/// introduced items only. In other modes, it returns MiniGameMain's own list, so changes to it
	/// affect the shared data.
	/// </summary>
	public List<MiniGame.ChordShape> GetListOfTablaturesParameter (){
		if (MiniGameMain.gameMode == MiniGame.GameMode.Combo) {
			List<MiniGame.ChordShape> presentedTablatures = new List<MiniGame.ChordShape> ();
			presentedTablatures.AddRange (miniGameMain.listOfTablatures);
			presentedTablatures.RemoveRange (amountOfChordPresentedAlready, miniGameMain.listOfTablatures.Count - amountOfChordPresentedAlready);

			return presentedTablatures;
		} else {
			return miniGameMain.listOfTablatures;
		}
	}

	/// <summary>
	/// Same prefix rule as the tablature getter, applied to sheets.
	/// </summary>
	public List<MiniGame.SheetNotes> GetListOfSheetsParameter (){
		if (MiniGameMain.gameMode == MiniGame.GameMode.Combo) {
			List<MiniGame.SheetNotes> presentedSheets = new List<MiniGame.SheetNotes> ();
			presentedSheets.AddRange (miniGameMain.listOfSheets);
			presentedSheets.RemoveRange (amountOfChordPresentedAlready, miniGameMain.listOfSheets.Count - amountOfChordPresentedAlready);

			return presentedSheets;
		} else {
			return miniGameMain.listOfSheets;
		}
	}

	public List<string> GetListOfChoosesParameter (){
		return miniGameMain.listOfNames;
	}

	public List<MiniGame.ChordLesson> GetListOfRoundsParameter (){
		return miniGameMain.listOfRounds;
    }

    public List<MiniGame.QuizQuestion> GetListOfQuizParameter() {
        return miniGameMain.listOfQuiz;
    }

	public bool GetShowFakeParameter(){
		return miniGameMain.showFakeChords;
	}

	/// <summary>
	/// Returns the field itself, which NewLevel clears and refills on each level.
	/// </summary>
	public List<string> GetListOfUniqueNamesValue(){
        return listOfUniqueNames;
	}

    public List<string> GetListOfUniqueDisplayNamesValue() {
        return listOfUniqueDisplayNames;
    }

	/// <summary>
	/// Returns -1 before the first level and after a reset.
	/// </summary>
	public int GetLevelValue(){
		return level;
	}

	public int GetAmountOfCorrectAnswersValue(){
		return amountOfCorrectAnswers;
    }

    public int GetAmountOfWrongAnswersValue() {
        return amountOfWrongAnswers;
    }
}
