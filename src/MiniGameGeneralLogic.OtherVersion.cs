/*
 * Runs a chord or quiz minigame session. It builds the HUD and play-area objects through a Zenject
 * container, counts correct and wrong answers, decides when a level or the whole session ends, and
 * reports each step through static events. Answer events from the minigame components arrive at
 * CorrectAnswer and WrongAnswer, which update the counters and call NewChord. NewChord uses
 * MiniGameMode to either start a level, end the session or raise the next-chord event. NewLevel
 * rebuilds the deduplicated choice names and triggers the present screens, and hiding the present
 * menu calls NewChord again, so a level that presents something waits for that menu to close.
 * State lives in this instance's counters, level and amountOfChordPresentedAlready, and in the
 * MiniGameMain singleton's EndScreenConditions.
 */
using Evaluation;
using P31.ImpossibleLibrary;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class MiniGameGeneralLogic : MonoBehaviour
{
    // Delegates
    public delegate void DelegateMethod();
    public delegate void DelegateMethod_Screen();
    /// <summary>
    /// Payload delegates: present events carry the list or text to show, and value events carry a
    /// single struct or number.
    /// </summary>
    public delegate void DelegateMethod_Present<T>(T data);
    public delegate void DelegateMethod_Value<T>(T value);

    /// <summary>
    /// Every event is raised behind a null check, so a step with no subscriber is skipped silently.
    /// Being static, each event is shared by all instances, and a handler stays attached until its
    /// owner removes it.
    /// </summary>
    public static event DelegateMethod OnTimer_Reset = null;
    public static event DelegateMethod OnTimer_Stop = null;
    public static event DelegateMethod OnTimer_Increase = null;
    public static event DelegateMethod OnTimer_Decrease = null;
    public static event DelegateMethod OnCombo_Reset = null;
    public static event DelegateMethod OnCombo_Add = null;
    public static event DelegateMethod OnScore_Reset = null;
    public static event DelegateMethod OnScore_Add = null;
    public static event DelegateMethod OnNewLevel = null;
    public static event DelegateMethod OnNewTablature = null;
    public static event DelegateMethod OnNewSheet = null;
    public static event DelegateMethod OnNewQuiz = null;
    /// <summary>
    /// Screen events carry no data; listeners read what they need from MiniGameMain or the Get
    /// methods below.
    /// </summary>
    public static event DelegateMethod_Screen OnShowEndScreen = null;
    public static event DelegateMethod_Screen OnShowPresent_Empty = null;
    public static event DelegateMethod_Present<TMiniGame_PresentData> OnShowPresent_Text = null;
    public static event DelegateMethod_Present<List<QTablature>> OnShowPresent_Tablature = null;
    public static event DelegateMethod_Present<List<TSheet>> OnShowPresent_Sheet = null;
    public static event DelegateMethod_Value<TEffectsStruct> OnEffectsPlay = null;
    public static event DelegateMethod_Value<int> OnSetMaxScore = null;

    // Parameters
    public GameObject timerGO;
    /// <summary>
    /// Prefabs passed to Instantiator. The placement path and scale for each one are chosen in
    /// Init.
    /// </summary>
    public GameObject scoreGO;
    public GameObject comboGO;
    public GameObject correctGO;
    public GameObject handsGO;
    public GameObject handGO;
    /// <summary>
    /// Center views go under pathTop at local y -650. Which one is used depends on MiniGameType,
    /// the current instrument and ScriptInfo flags.
    /// </summary>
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
    /// <summary>
    /// Logic prefabs must carry the MiniGameN component whose Init(this) is called right after
    /// instantiation.
    /// </summary>
    public GameObject miniGame1GO;
    public GameObject miniGame2GO;
    public GameObject miniGame3GO;
    public GameObject miniGame4GO;
    public GameObject miniGame8GO;
    public GameObject skipButtonGO;

    // Variables
    private int level = -1;
    /// <summary>
    /// Built by NewLevel from ListOfNames, or from the round's chordNames. Duplicates are dropped
    /// and first-seen order is kept. The same list object is refilled each time, so holders of it
    /// see the new contents.
    /// </summary>
    private List<string> listOfUniqueNames = new List<string>();
    private List<string> listOfUniqueDisplayNames = new List<string>();
    /// <summary>
    /// Cached in Init. Every method except the event handlers wired in Awake relies on it being
    /// set.
    /// </summary>
    private MiniGameMain miniGameMain;
    /// <summary>
    /// Reset to 0 by ResetGame. In Round mode NewLevel also resets it, so it counts per round
    /// there.
    /// </summary>
    private int amountOfCorrectAnswers;
    private int amountOfWrongAnswers;
    /// <summary>
    /// Streak counter. It is cleared by a wrong answer and by a level-up in Combo; three in a row
    /// triggers a Combo level.
    /// </summary>
    private int amountOfCorrectAnswersInRow;
    /// <summary>
    /// Combo keeps only the first this-many chords in play. Example: with 5 tablatures and a value
    /// of 3, GetListOfTablaturesParameter returns the first 3. It must never exceed the list count,
    /// or RemoveRange throws.
    /// </summary>
    private int amountOfChordPresentedAlready;

    /// <summary>
    /// Set by Zenject's method injection, and used by every Instantiator call.
    /// </summary>
    private DiContainer diContainer;

    void Awake()
    {
        // Time running out ends the session through TimeIsZero with reachedEnd false.
        MiniGameTimer.OnMGTimer_Zero_Screen += TimeIsZero;
        PauseMenuPage.OnRestart_Pressed += ResetGame;
        MiniGameEndMenu.OnRestart_Pressed += ResetGame;
        // Hiding the present screen resumes play. This is how flow continues after NewLevel has
        // returned early to show something.
        MiniGamePresentMenu.OnHidePresentScreen += NewChord;
        MiniGame1_ChordQuiz.OnCorrectAnswer += CorrectAnswer;
        MiniGame1_ChordQuiz.OnWrongAnswer += WrongAnswer;
        MiniGame2_TapChord.OnCorrectAnswer += CorrectAnswer;
        MiniGame2_TapChord.OnWrongAnswer += WrongAnswer;
        MiniGame3_EarTrainer.OnCorrectAnswer += CorrectAnswer;
        MiniGame3_EarTrainer.OnWrongAnswer += WrongAnswer;

        // Just for the practice mode
        if (MiniGameMain.MiniGameMode != MGMODE.Practice)
        {
            MiniGame4_ChordPlay.OnCorrectAnswer += CorrectAnswer;
        }
        else
        {
            // In Practice the next button counts as a correct answer, and MiniGame4_ChordPlay's
            // correct event is not subscribed.
            MiniGameNextButton.OnPressed += CorrectAnswer;
        }

        MiniGame8_QuestionQuiz.OnCorrectAnswer += CorrectAnswer;
        MiniGame8_QuestionQuiz.OnWrongAnswer += WrongAnswer;
    }

    /// <summary>
    /// Zenject calls this method and supplies the container. Init uses it through Instantiator, so
    /// injection must happen before Start.
    /// </summary>
    [Inject]
    public void Initialize(DiContainer pDiContainer)
    {
        this.diContainer = pDiContainer;
    }

    /// <summary>
    /// Removes every handler added in Awake. The static events would otherwise keep calling this
    /// destroyed component.
    /// </summary>
    void OnDestroy()
    {
        MiniGameTimer.OnMGTimer_Zero_Screen -= TimeIsZero;
        PauseMenuPage.OnRestart_Pressed -= ResetGame;
        MiniGameEndMenu.OnRestart_Pressed -= ResetGame;
        MiniGamePresentMenu.OnHidePresentScreen -= NewChord;
        MiniGame1_ChordQuiz.OnCorrectAnswer -= CorrectAnswer;
        MiniGame1_ChordQuiz.OnWrongAnswer -= WrongAnswer;
        MiniGame2_TapChord.OnCorrectAnswer -= CorrectAnswer;
        MiniGame2_TapChord.OnWrongAnswer -= WrongAnswer;
        MiniGame3_EarTrainer.OnCorrectAnswer -= CorrectAnswer;
        MiniGame3_EarTrainer.OnWrongAnswer -= WrongAnswer;

        // Just for the practice mode
        if (MiniGameMain.MiniGameMode != MGMODE.Practice)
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

    /// <summary>
    /// Setup runs in Start rather than Awake, after the Awake subscriptions and the injected
    /// container are in place.
    /// </summary>
    void Start()
    {
        Init();
    }

    // //////////////////////////////////////////////////////// Animation

    private GameObject Instantiator(GameObject prefab, string parent, Vector3 localPosition, float localScale = 1)
    {
        // The parent is found by name or path below this object. If the path matches no child,
        // Find returns null and the .transform access throws.
        Transform newParent = transform.Find(parent).transform;

        return Instantiator(prefab, newParent, localPosition, localScale);
    }

    /// <summary>
    /// The prefab is instantiated through the container so its components receive injections.
    /// </summary>
    private GameObject Instantiator(GameObject prefab, Transform parent, Vector3 localPosition, float localScale = 1)
    {
        GameObject newGO = this.diContainer.InstantiatePrefab(prefab);
        newGO.transform.parent = parent;
        // Scale and position are written after parenting so they apply relative to the new parent.
        // Example: 0.9 gives a uniform scale of (0.9, 0.9, 0.9).
        newGO.transform.localScale = new Vector3(localScale, localScale, localScale);
        newGO.transform.localPosition = localPosition;

        return newGO;
    }

    // //////////////////////////////////////////////////////// Logic

    void Init()
    {
        // The HUD and play area are built in a fixed order: score, then timer or skip button, then
        // combo or arrow, then the correct indicator, then the type-specific center view with its
        // logic prefab. ResetGame runs last. newGO is reused, so only the last instance is kept.
        miniGameMain = SingletonBehaviour<MiniGameMain>.Instance;

        GameObject newGO = null;

        // Score
        newGO = Instantiator(scoreGO, LevelManager_TimeNScore.pathLeftTop, Vector3.zero);

        // Time
        if (!miniGameMain.ScriptInfo.UnlimitedTime)
        {
            // The timer is given the total seconds plus the seconds added on a level-up and taken
            // on a wrong answer. It reacts to the OnTimer_* events.
            newGO = Instantiator(timerGO, LevelManager_TimeNScore.pathRightTop, Vector3.zero);
            newGO.GetComponent<MiniGameTimer>().Init(miniGameMain.ScriptInfo.TotalSeconds, miniGameMain.ScriptInfo.PlusSeconds, miniGameMain.ScriptInfo.MinusSeconds);
        }
        else
        {
            // With unlimited time there is no timer. A skip button appears only when
            // Methods_General.StringIsFalseOrTrue accepts ScriptInfo.Source.
            if (Methods_General.StringIsFalseOrTrue(miniGameMain.ScriptInfo.Source))
            {
                // The button calls the static ShowEndScreen directly and leaves
                // EndScreenConditions.reachedEnd as it is, which is false unless the session
                // already ended normally.
                newGO = Instantiator(skipButtonGO, LevelManager_TimeNScore.pathRightTop, Vector3.zero);
                // Here goes on click function for going to the end
                newGO.GetComponentInChildren<UIEventTrigger>().onClick.Add(new EventDelegate(ShowEndScreen));
            }
        }

        // Combo
        if (MiniGameMain.MiniGameMode == MGMODE.Combo)
        {
            newGO = Instantiator(comboGO, LevelManager_TimeNScore.pathRight, Vector3.zero);
        }
        else
        {
            // The arrow appears only outside Combo mode, since the combo counter takes the same
            // right-side slot.
            if (miniGameMain.ScriptInfo.MGPArrow)
            {
                newGO = Instantiator(arrowMGPGO, LevelManager_TimeNScore.pathRight, Vector3.zero);
            }
        }

        // Correct answer or not
        if (!MiniGameMain.GameplayGame)
        {
            // The correct/wrong indicator is shown only when GameplayGame is false.
            newGO = Instantiator(correctGO, LevelManager_TimeNScore.pathCenter, Vector3.zero);
        }

        // Minigame type dependend things
        switch (MiniGameMain.MiniGameType)
        {
            case MGTYPE.Chord_Quiz:
                // Branch order matters: a sheet game always gets the sheet view, even on piano.
                // The keyboard is used only for piano outside sheet games. An instrument other
                // than guitar, ukulele or bass gets no fretboard here, but can still get the hand.
                if (!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano)
                {
                    if (ProfileManager.CurrentInstrument == Instrument.Guitar)
                    {
                        // Only the guitar fretboard is scaled down to 0.9. Every fretboard
                        // receives ShowDotsAfterSeconds.
                        newGO = Instantiator(centerGuitarGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 0.9f);
                        newGO.GetComponent<MiniGame_Fretboard>().Init(miniGameMain.ScriptInfo.ShowDotsAfterSeconds);
                    }
                    else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
                    {
                        newGO = Instantiator(centerUkuleleGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                        newGO.GetComponent<MiniGame_Fretboard>().Init(miniGameMain.ScriptInfo.ShowDotsAfterSeconds);
                    }
                    else if (ProfileManager.CurrentInstrument == Instrument.Bass)
                    {
                        newGO = Instantiator(centerBassGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                        newGO.GetComponent<MiniGame_Fretboard>().Init(miniGameMain.ScriptInfo.ShowDotsAfterSeconds);
                    }

                    // The hand overlay depends on the static MiniGameMain.DisableColorsForFingers.
                    // Chord_Play uses ScriptInfo.DisableColors instead.
                    if (!MiniGameMain.DisableColorsForFingers)
                    {
                        newGO = Instantiator(handGO, LevelManager_TimeNScore.pathRightBottom, new Vector3(-120, 120, 0), 1);
                    }
                }
                else if (MiniGameMain.SheetMiniGame)
                {
                    newGO = Instantiator(centerSheetGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                    newGO.GetComponent<MiniGame_Sheet>().Init(miniGameMain.ScriptInfo.ShowDotsAfterSeconds);
                }
                else if (ProfileManager.CurrentInstrument == Instrument.Piano)
                {
                    newGO = Instantiator(centerKeyboardGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                    newGO.GetComponent<MiniGame_Keyboard>().Init();
                    // Piano gets a two-hands overlay at a different offset (-150, 130) from the
                    // single hand (-120, 120).
                    newGO = Instantiator(handsGO, LevelManager_TimeNScore.pathRightBottom, new Vector3(-150, 130, 0), 1);
                }

                // Play logic
                newGO = Instantiator(miniGame1GO, this.transform, Vector3.zero, 1);
                // Gives the logic component this instance. Its answers come back through the
                // OnCorrectAnswer/OnWrongAnswer events subscribed in Awake.
                newGO.GetComponent<MiniGame1_ChordQuiz>().Init(this);
                break;
            case MGTYPE.Chord_Tap:
                // Tap mode has no piano or sheet view. With any other instrument, only the logic
                // prefab is created.
                if (ProfileManager.CurrentInstrument == Instrument.Guitar)
                {
                    newGO = Instantiator(centerTapGuitarGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                }
                else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
                {
                    newGO = Instantiator(centerTapUkuleleGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                }
                else if (ProfileManager.CurrentInstrument == Instrument.Bass)
                {
                    newGO = Instantiator(centerTapBassGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                }

                // Play logic
                newGO = Instantiator(miniGame2GO, this.transform, Vector3.zero, 1);
                newGO.GetComponent<MiniGame2_TapChord>().Init(this);
                break;
            case MGTYPE.Chord_Hearing:
                // Speaker logic
                newGO = Instantiator(centerSpeakerGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);

                // Play logic
                newGO = Instantiator(miniGame3GO, this.transform, Vector3.zero, 1);
                newGO.GetComponent<MiniGame3_EarTrainer>().Init(this);
                break;
            case MGTYPE.Chord_Play:
                // Unlike Chord_Quiz, ScriptInfo.ShowInstrumentAndSheet also sends a non-sheet game
                // to the sheet view.
                if (!MiniGameMain.SheetMiniGame && !miniGameMain.ScriptInfo.ShowInstrumentAndSheet && ProfileManager.CurrentInstrument != Instrument.Piano)
                {
                    if (ProfileManager.CurrentInstrument == Instrument.Guitar)
                    {
                        if (!miniGameMain.ScriptInfo.MGPView)
                        {
                            newGO = Instantiator(centerGuitarGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 0.9f);
                            newGO.GetComponent<MiniGame_Fretboard>().Init(miniGameMain.ScriptInfo.ShowDotsAfterSeconds);
                        }
                        else
                        {
                            // The MGP guitar view gets no MiniGame_Fretboard.Init call, unlike the
                            // other fretboards.
                            newGO = Instantiator(centerMGPGuitarGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 0.9f);
                        }
                    }
                    else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
                    {
                        newGO = Instantiator(centerUkuleleGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                        newGO.GetComponent<MiniGame_Fretboard>().Init(miniGameMain.ScriptInfo.ShowDotsAfterSeconds);
                    }
                    else if (ProfileManager.CurrentInstrument == Instrument.Bass)
                    {
                        newGO = Instantiator(centerBassGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                        newGO.GetComponent<MiniGame_Fretboard>().Init(miniGameMain.ScriptInfo.ShowDotsAfterSeconds);
                    }

                    if (!miniGameMain.ScriptInfo.DisableColors)
                    {
                        newGO = Instantiator(handGO, LevelManager_TimeNScore.pathRightBottom, new Vector3(-120, 120, 0), 1);
                    }
                }
                else if (MiniGameMain.SheetMiniGame || miniGameMain.ScriptInfo.ShowInstrumentAndSheet)
                {
                    newGO = Instantiator(centerSheetGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                    newGO.GetComponent<MiniGame_Sheet>().Init(miniGameMain.ScriptInfo.ShowDotsAfterSeconds);
                }
                else if (ProfileManager.CurrentInstrument == Instrument.Piano)
                {
                    newGO = Instantiator(centerKeyboardGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);
                    newGO.GetComponent<MiniGame_Keyboard>().Init();
                    newGO = Instantiator(handsGO, LevelManager_TimeNScore.pathRightBottom, new Vector3(-150, 130, 0), 1);
                }

                // Play logic
                newGO = Instantiator(miniGame4GO, this.transform, Vector3.zero, 1);
                newGO.GetComponent<MiniGame4_ChordPlay>().Init(this);
                break;
            case MGTYPE.Question_Quiz:
                // Quiz logic
                newGO = Instantiator(centerQuizGO, LevelManager_TimeNScore.pathTop, new Vector3(0, -650, 0), 1);

                // Play logic
                newGO = Instantiator(miniGame8GO, this.transform, Vector3.zero, 1);
                newGO.GetComponent<MiniGame8_QuestionQuiz>().Init(this);
                break;
        }

        // Do the first chord
        ResetGame();
    }

    /// <summary>
    /// Called at the end of Init and whenever a restart is pressed. It clears all progress, then
    /// calls NewChord so the first level starts.
    /// </summary>
    void ResetGame()
    {
        // Set some variables
        level = -1;
        // level -1 means no level has started. Both NewChord and NewLevel use this to detect the
        // first run.
        amountOfCorrectAnswers = 0;
        amountOfWrongAnswers = 0;
        amountOfCorrectAnswersInRow = 0;

        // Reset the results
        SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.reachedEnd = false;
        SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.correctAnswers = 0;
        SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.wrongAnswers = 0;
        SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.currentTime = 1.0f;

        // Timer reset, this needs to happen before the max score because of the listeners
        if (OnTimer_Reset != null) { OnTimer_Reset(); }

        // Combo reset, this needs to happen before the max score because of the listeners
        if (OnCombo_Reset != null) { OnCombo_Reset(); }

        // Set the max score
        if (MiniGameMain.MiniGameType == MGTYPE.Question_Quiz)
        {
            // A quiz session's maximum score is the number of quiz entries.
            if (OnSetMaxScore != null) { OnSetMaxScore(miniGameMain.ListOfQuiz.Count); }
        }
        else if (MiniGameMain.MiniGameMode == MGMODE.Once || MiniGameMain.MiniGameMode == MGMODE.Practice)
        {
            if (OnSetMaxScore != null)
            {
                // Throughout this class, tablatures serve non-piano instruments in non-sheet
                // games, and sheets serve sheet games and piano.
                if (!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano)
                {
                    // A TimesToPlayInOnceAndPractice below 1 means the whole list. Example: with 0
                    // and 8 tablatures, the max is 8; with 5, the max is 5. Combo and Round set no
                    // max here; Round sets its own per round.
                    if (miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice < 1)
                    {
                        OnSetMaxScore(miniGameMain.ListOfTablatures.Count);
                    }
                    else
                    {
                        OnSetMaxScore(miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice);
                    }
                }
                else
                {
                    if (miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice < 1)
                    {
                        OnSetMaxScore(miniGameMain.ListOfSheets.Count);
                    }
                    else
                    {
                        OnSetMaxScore(miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice);
                    }
                }
            }
        }

        // Score reset
        if (OnScore_Reset != null) { OnScore_Reset(); }

        // Amount off chord presented reset
        if (!miniGameMain.ScriptInfo.ShowPresentScreen)
        {
            // Without a present screen, the whole list counts as already presented. Example: with
            // 6 tablatures, RemoveRange(6, 0) in the Combo getters keeps all 6.
            if (!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano)
            {
                amountOfChordPresentedAlready = miniGameMain.ListOfTablatures.Count;
            }
            else
            {
                amountOfChordPresentedAlready = miniGameMain.ListOfSheets.Count;
            }
        }

        if (MiniGameMain.MiniGameMode == MGMODE.Combo)
        {
            if (miniGameMain.ScriptInfo.ShowPresentScreen)
            {
                // The first NewLevel adds one. Example: with AmountOfChordsInBeginning 3, this
                // sets 2, and the first level presents 3 chords.
                amountOfChordPresentedAlready = miniGameMain.ScriptInfo.AmountOfChordsInBeginning - 1;
            }
        }

        // Start the next chord
        NewChord();
    }

    /// <summary>
    /// Decides what follows an answer or a closed present screen: start a level (often returning
    /// early so a present screen can run), end the session after a 0.75 s delay, or fall through
    /// and raise the next-chord event for the current minigame type.
    /// </summary>
    void NewChord()
    {
        // When should we start a new level
        switch (MiniGameMain.MiniGameMode)
        {
            case MGMODE.Combo:
                // Needs to be done when you can't select null as chord
                if (miniGameMain.ScriptInfo.ShowPresentScreen)
                {
                    // First call after a reset. The return skips the next-chord event; it comes
                    // once the present menu hides and calls NewChord again.
                    if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0 && level == -1)
                    {
                        // This new level makes sure to put the first chord in the stack
                        NewLevel();
                        return;
                    }

                    // Every third correct answer in a row starts a level and adds time. Example:
                    // answers C, C, C reach 3, the streak goes back to 0, and the level goes up by
                    // one.
                    if (amountOfCorrectAnswersInRow == 3)
                    {
                        amountOfCorrectAnswersInRow = 0;
                        NewLevel();
                        if (OnTimer_Increase != null) { OnTimer_Increase(); }
                        return;
                    }
                }
                else
                {
                    // Without a present screen, the first-run NewLevel does not return, so the
                    // first chord event is raised in the same call.
                    if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0) // First run
                    {
                        NewLevel();
                    }
                    else if (amountOfCorrectAnswersInRow == 3)
                    {
                        amountOfCorrectAnswersInRow = 0;
                        NewLevel();
                        if (OnTimer_Increase != null) { OnTimer_Increase(); }
                    }
                }
                break;
            case MGMODE.Practice:
            case MGMODE.Once:
                if (miniGameMain.ScriptInfo.ShowPresentScreen)
                {
                    if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0 && level == -1)
                    {
                        // The counter is set again here because ResetGame sets it only in the
                        // other two cases.
                        amountOfChordPresentedAlready = miniGameMain.ScriptInfo.AmountOfChordsInBeginning - 1;
                        NewLevel();
                        return;
                    }

                    // With TimesToPlayInOnceAndPractice below 1, the session ends once the correct
                    // answers cover the list for the active instrument mode. Example: 4 tablatures
                    // on guitar end at the 4th correct answer.
                    if (miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice < 1)
                    {
                        // There is a difference between instruments when it comes to the possiblity to play
                        if (amountOfCorrectAnswers >= GetListOfTablaturesParameter().Count)
                        {
                            if (!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano)
                            {
                                SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.reachedEnd = true;
                                StartCoroutine(WaitBeforeEnd());
                                return;
                            }
                        }

                        // Reached when the tablature check did not end the session. This check
                        // ends it only for sheet games or piano.
                        if (amountOfCorrectAnswers >= GetListOfSheetsParameter().Count)
                        {
                            if (MiniGameMain.SheetMiniGame || ProfileManager.CurrentInstrument == Instrument.Piano)
                            {
                                SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.reachedEnd = true;
                                StartCoroutine(WaitBeforeEnd());
                                return;
                            }
                        }
                    }
                    else
                    {
                        // This ending shows up regardless the instrument mode
                        if (amountOfCorrectAnswers >= miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice)
                        {
                            // With a set count, the end comes at that many correct answers,
                            // whichever list is in use.
                            SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.reachedEnd = true;
                            StartCoroutine(WaitBeforeEnd());
                            return;
                        }
                    }
                }
                else
                {
                    switch (MiniGameMain.MiniGameType)
                    {
                        case MGTYPE.Question_Quiz:
                            // A quiz ends after as many correct answers as there are quiz entries;
                            // wrong answers do not count toward the end.
                            if (amountOfCorrectAnswers >= GetListOfQuizParameter().Count)
                            {
                                SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.reachedEnd = true;
                                StartCoroutine(WaitBeforeEnd());
                                return;
                            }
                            else if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0) // First run
                            {
                                NewLevel();
                            }
                            break;
                        // Falling past every end check means the session goes on, and the
                        // next-chord event is raised below.
                        default:
                            // This ending shows up when the amount of times to play in once and practice is not set
                            if (amountOfCorrectAnswers >= GetListOfTablaturesParameter().Count && !MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano && miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice < 1)
                            {
                                // This list-based end applies only to tablature instruments and
                                // only when no fixed count is set.
                                SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.reachedEnd = true;
                                StartCoroutine(WaitBeforeEnd());
                                return;
                            }
                            else if (amountOfCorrectAnswers >= GetListOfSheetsParameter().Count)
                            {
                                // Sheet games and piano end on the sheet count, again only when no
                                // fixed count is set.
                                if (MiniGameMain.SheetMiniGame || ProfileManager.CurrentInstrument == Instrument.Piano)
                                {
                                    if (miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice < 1)
                                    {
                                        SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.reachedEnd = true;
                                        StartCoroutine(WaitBeforeEnd());
                                        return;
                                    }
                                }
                            }

                            // This ending shows up when a limited amount of chords needs to be played
                            if (amountOfCorrectAnswers >= miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice && miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice > 0)
                            {
                                // A fixed count above 0 ends the session at that many correct
                                // answers for every instrument.
                                SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.reachedEnd = true;
                                StartCoroutine(WaitBeforeEnd());
                                return;
                            }

                            if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0) // First run
                            {
                                NewLevel();
                            }
                            break;
                    }
                }
                break;
            // Each round ends after its times value of correct answers, or after its chordNames
            // count when times is 0. NewLevel then presents the next round or ends the session.
            case MGMODE.Round:
                if (level == -1)
                {
                    // Returns so the next chord waits until the round's present screen is hidden.
                    NewLevel();
                    return;
                }
                else if (miniGameMain.ListOfRounds[level].times != 0)
                {
                    // NewLevel resets amountOfCorrectAnswers per round, so this compares progress
                    // within the current round only.
                    if (amountOfCorrectAnswers >= GetListOfRoundsParameter()[level].times)
                    {
                        NewLevel();
                        return;
                    }
                }
                else
                {
                    if (amountOfCorrectAnswers >= GetListOfRoundsParameter()[level].chordNames.Count)
                    {
                        NewLevel();
                        return;
                    }
                }
                break;
            default:
                Debug.Log("Unsupported mode! " + MiniGameMain.MiniGameMode);
                break;
        }

        // Minigame type dependend functions
        switch (MiniGameMain.MiniGameType)
        {
            // Reached only when no branch above returned. Quiz sessions get a new question; others
            // get a tablature or sheet event, chosen by the instrument rule.
            case MGTYPE.Question_Quiz:
                if (OnNewQuiz != null) { OnNewQuiz(); }
                break;
            default:
                if (!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano)
                {
                    if (OnNewTablature != null) { OnNewTablature(); }
                }
                else
                {
                    if (OnNewSheet != null) { OnNewSheet(); }
                }
                break;
        }
    }

    void NewLevel()
    {
        // The level is raised before OnNewLevel so listeners reading GetLevelValue see the new
        // level. Example: the first call moves it from -1 to 0.
        level++;
        if (OnNewLevel != null) { OnNewLevel(); }

        switch (MiniGameMain.MiniGameMode)
        {
            case MGMODE.Combo:
                // Deduplication keeps first-occurrence order. Example: C, G, C, Am becomes C, G,
                // Am.
                listOfUniqueNames.Clear();
                foreach (string s in miniGameMain.ListOfNames)
                {
                    if (!listOfUniqueNames.Contains(s))
                    {
                        listOfUniqueNames.Add(s);
                    }
                }

                // Display names are rebuilt only for the quiz and hearing types; for other types
                // the list keeps its earlier contents.
                if (MiniGameMain.MiniGameType == MGTYPE.Chord_Quiz || MiniGameMain.MiniGameType == MGTYPE.Chord_Hearing)
                {
                    listOfUniqueDisplayNames.Clear();
                    foreach (string s in miniGameMain.ListOfDisplayNames)
                    {
                        if (!listOfUniqueDisplayNames.Contains(s))
                        {
                            listOfUniqueDisplayNames.Add(s);
                        }
                    }
                }

                if (miniGameMain.ScriptInfo.ShowPresentScreen)
                {
                    // && binds tighter than ||, so this means: more tablatures remain on a
                    // tablature instrument, or more sheets remain in a sheet or piano game.
                    if (miniGameMain.ListOfTablatures.Count > amountOfChordPresentedAlready
                        && !MiniGameMain.SheetMiniGame
                        && ProfileManager.CurrentInstrument != Instrument.Piano
                        || miniGameMain.ListOfSheets.Count > amountOfChordPresentedAlready
                        && (MiniGameMain.SheetMiniGame || ProfileManager.CurrentInstrument == Instrument.Piano))
                    {
                        // One more chord joins the set in play; GetListOf*Parameter in Combo now
                        // includes it.
                        amountOfChordPresentedAlready++;
                        if (OnShowPresent_Tablature != null || OnShowPresent_Sheet != null)
                        {
                            // The first level shows every chord in play at once. Later levels show
                            // only the newly added chord, through the delayed coroutine.
                            if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0 && level == 0)
                            {
                                if (!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano)
                                {
                                    List<QTablature> newList = new List<QTablature>();
                                    newList.AddRange(miniGameMain.ListOfTablatures);
                                    // Trims to the chords in play. Example: 5 tablatures with 3
                                    // presented runs RemoveRange(3, 2), which leaves indices 0 to
                                    // 2.
                                    newList.RemoveRange(amountOfChordPresentedAlready, miniGameMain.ListOfTablatures.Count - amountOfChordPresentedAlready);

                                    for (int i = 0; i < miniGameMain.ListOfSkip.Count; i++)
                                    {
                                        // Each name in ListOfSkip removes at most the first chord
                                        // with that name, so skipped chords are not presented.
                                        newList.Remove(newList.Find(x => x.name == miniGameMain.ListOfSkip[i]));
                                    }

                                    OnShowPresent_Tablature(newList);
                                }
                                else
                                {
                                    List<TSheet> newList = new List<TSheet>();
                                    newList.AddRange(miniGameMain.ListOfSheets);
                                    newList.RemoveRange(amountOfChordPresentedAlready, miniGameMain.ListOfSheets.Count - amountOfChordPresentedAlready);

                                    for (int i = 0; i < miniGameMain.ListOfSkip.Count; i++)
                                    {
                                        newList.Remove(newList.Find(x => x.name == miniGameMain.ListOfSkip[i]));
                                    }

                                    OnShowPresent_Sheet(newList);
                                }
                            }
                            else
                            {
                                StartCoroutine(WaitBeforePresent_Combo());
                            }
                            // The empty present screen is raised immediately, even though a later
                            // level's content arrives 0.75 s later from the coroutine.
                            if (OnShowPresent_Empty != null) { OnShowPresent_Empty(); }
                        }
                        // Returns without raising a chord; the present menu's hide event calls
                        // NewChord afterwards.
                        return;
                    }
                    else
                    {
                        // Nothing new is left to present, so play continues at once. The streak is
                        // already 0, so this NewChord call raises the next chord instead of
                        // starting another level.
                        NewChord();
                    }
                }
                break;
            case MGMODE.Practice:
            case MGMODE.Once:
                listOfUniqueNames.Clear();
                foreach (string s in miniGameMain.ListOfNames)
                {
                    if (!listOfUniqueNames.Contains(s))
                    {
                        listOfUniqueNames.Add(s);
                    }
                }

                if (MiniGameMain.MiniGameType == MGTYPE.Chord_Quiz || MiniGameMain.MiniGameType == MGTYPE.Chord_Hearing)
                {
                    listOfUniqueDisplayNames.Clear();
                    foreach (string s in miniGameMain.ListOfDisplayNames)
                    {
                        if (!listOfUniqueDisplayNames.Contains(s))
                        {
                            listOfUniqueDisplayNames.Add(s);
                        }
                    }
                }

                // In Once and Practice, the full list minus skipped names is presented only at the
                // very start (level 0 with no answers). Later levels present nothing.
                if (miniGameMain.ScriptInfo.ShowPresentScreen)
                {
                    if (OnShowPresent_Tablature != null || OnShowPresent_Sheet != null)
                    {
                        if (amountOfCorrectAnswers == 0 && amountOfWrongAnswers == 0 && level == 0)
                        {
                            if (!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano)
                            {
                                List<QTablature> newList = new List<QTablature>();
                                newList.AddRange(miniGameMain.ListOfTablatures);

                                for (int i = 0; i < miniGameMain.ListOfSkip.Count; i++)
                                {
                                    newList.Remove(newList.Find(x => x.name == miniGameMain.ListOfSkip[i]));
                                }

                                OnShowPresent_Tablature(newList);
                            }
                            else
                            {
                                List<TSheet> newList = new List<TSheet>();
                                newList.AddRange(miniGameMain.ListOfSheets);

                                for (int i = 0; i < miniGameMain.ListOfSkip.Count; i++)
                                {
                                    newList.Remove(newList.Find(x => x.name == miniGameMain.ListOfSkip[i]));
                                }

                                OnShowPresent_Sheet(newList);
                            }
                        }

                        if (OnShowPresent_Empty != null) { OnShowPresent_Empty(); }
                    }
                }
                break;
            case MGMODE.Round:
                // Clears the per-round count before the end check, so each round's threshold in
                // NewChord counts from zero.
                amountOfCorrectAnswers = 0;

                // Moving past the last round ends the session. Example: with 3 rounds, reaching
                // level 3 triggers the end screen.
                if (level >= miniGameMain.ListOfRounds.Count)
                {
                    SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.reachedEnd = true;
                    StartCoroutine(WaitBeforeEnd());
                    return;
                }
                else
                {
                    // The first round appears at once, and later ones after 0.75 s. The coroutine
                    // reads level only after the wait.
                    if (level == 0)
                    {
                        StartCoroutine(WaitBeforePresent_Round(0));
                    }
                    else
                    {
                        StartCoroutine(WaitBeforePresent_Round(0.75f));
                    }


                    // Choices for the round come from its chordNames, deduplicated the same way as
                    // in the other modes.
                    listOfUniqueNames.Clear();
                    foreach (string s in miniGameMain.ListOfRounds[level].chordNames)
                    {
                        if (!listOfUniqueNames.Contains(s))
                        {
                            listOfUniqueNames.Add(s);
                        }
                    }
                }
                break;
            default:
                Debug.Log("Unsupported mode! " + MiniGameMain.MiniGameMode);
                break;
        }
    }

    /// <summary>
    /// After 0.75 s, shows only the chord added by the latest Combo level. Its index is
    /// amountOfChordPresentedAlready - 1, because NewLevel already added one. Example: a counter of
    /// 4 shows index 3.
    /// </summary>
    IEnumerator WaitBeforePresent_Combo()
    {
        yield return new WaitForSeconds(0.75f);

        if (!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano)
        {
            List<QTablature> newList = new List<QTablature>();
            newList.Add(miniGameMain.ListOfTablatures[amountOfChordPresentedAlready - 1]);

            for (int i = 0; i < miniGameMain.ListOfSkip.Count; i++)
            {
                // If the new chord's name is in ListOfSkip, the list sent is empty.
                newList.Remove(newList.Find(x => x.name == miniGameMain.ListOfSkip[i]));
            }

            if (OnShowPresent_Tablature != null) { OnShowPresent_Tablature(newList); }
        }
        else
        {
            List<TSheet> newList = new List<TSheet>();
            newList.Add(miniGameMain.ListOfSheets[amountOfChordPresentedAlready - 1]);

            for (int i = 0; i < miniGameMain.ListOfSkip.Count; i++)
            {
                newList.Remove(newList.Find(x => x.name == miniGameMain.ListOfSkip[i]));
            }

            if (OnShowPresent_Sheet != null) { OnShowPresent_Sheet(newList); }
        }
    }

    /// <summary>
    /// Same as the Combo version, but it indexes amountOfChordPresentedAlready itself, so the
    /// counter must be below the list count when it runs.
    /// </summary>
    IEnumerator WaitBeforePresent_Once()
    {
        yield return new WaitForSeconds(0.75f);

        if (!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano)
        {
            List<QTablature> newList = new List<QTablature>();
            newList.Add(miniGameMain.ListOfTablatures[amountOfChordPresentedAlready]);

            for (int i = 0; i < miniGameMain.ListOfSkip.Count; i++)
            {
                newList.Remove(newList.Find(x => x.name == miniGameMain.ListOfSkip[i]));
            }

            if (OnShowPresent_Tablature != null) { OnShowPresent_Tablature(newList); }
        }
        else
        {
            List<TSheet> newList = new List<TSheet>();
            newList.Add(miniGameMain.ListOfSheets[amountOfChordPresentedAlready]);

            for (int i = 0; i < miniGameMain.ListOfSkip.Count; i++)
            {
                newList.Remove(newList.Find(x => x.name == miniGameMain.ListOfSkip[i]));
            }

            if (OnShowPresent_Sheet != null) { OnShowPresent_Sheet(newList); }
        }
    }

    /// <summary>
    /// Delayed presentation of a round. It sets the round's max score (times, or the chordNames
    /// count when times is 0), resets the score, then shows the round's title, text and video link,
    /// followed by the empty present event.
    /// </summary>
    IEnumerator WaitBeforePresent_Round(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        if (OnSetMaxScore != null)
        {
            // Example: a round with times 0 and four chord names gets a max score of 4.
            if (miniGameMain.ListOfRounds[level].times != 0)
            {
                OnSetMaxScore(miniGameMain.ListOfRounds[level].times);
            }
            else
            {
                OnSetMaxScore(miniGameMain.ListOfRounds[level].chordNames.Count);
            }

            // Score reset
            if (OnScore_Reset != null) { OnScore_Reset(); }
        }

        if (OnShowPresent_Text != null)
        {
            OnShowPresent_Text(new TMiniGame_PresentData(miniGameMain.ListOfRounds[level].title, miniGameMain.ListOfRounds[level].text, miniGameMain.ListOfRounds[level].videoLink));
        }
        if (OnShowPresent_Empty != null) { OnShowPresent_Empty(); }
    }

    /// <summary>
    /// The 0.75 s delay gives the last answer's effects time to play before the end screen opens.
    /// </summary>
    IEnumerator WaitBeforeEnd()
    {
        yield return new WaitForSeconds(0.75f);

        ShowEndScreen();
    }

    /// <summary>
    /// Static so the skip button can call it without an instance. It does not change
    /// EndScreenConditions.
    /// </summary>
    public static void ShowEndScreen()
    {
        if (OnShowEndScreen != null) { OnShowEndScreen(); }
    }

    void TimeIsZero()
    {
        // Running out of time always counts as not reaching the end, even if the answers were
        // enough.
        SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.reachedEnd = false;
        ShowEndScreen();
    }

    // //////////////////////////////////////// Logic

    public void CorrectAnswer()
    {
        // The total and the streak both go up. In Combo, the streak drives the level-ups checked
        // in NewChord.
        amountOfCorrectAnswers++;
        amountOfCorrectAnswersInRow++;

        // The correct count is stored for the end screen in every mode except Once; the wrong
        // count is stored only in Once.
        if (MiniGameMain.MiniGameMode != MGMODE.Once)
        {
            SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.correctAnswers = amountOfCorrectAnswers;
        }

        if (OnScore_Add != null) { OnScore_Add(); }
        if (OnCombo_Add != null) { OnCombo_Add(); }

        // Tap mode plays no correct-answer effect here.
        if (MiniGameMain.MiniGameType != MGTYPE.Chord_Tap)
        {
            if (OnEffectsPlay != null) { OnEffectsPlay(new TEffectsStruct(EFFECT.CorrectAnswer, 0)); }
        }

        // A correct answer always moves on right away, possibly ending the session or starting a
        // level.
        NewChord();
    }

    /// <summary>
    /// Clears the streak, resets the combo, takes time off and plays the wrong effect. Only Tap
    /// mode moves on, after 1 s; other types keep the same chord until a correct answer.
    /// </summary>
    public void WrongAnswer()
    {
        amountOfWrongAnswers++;
        amountOfCorrectAnswersInRow = 0;

        if (MiniGameMain.MiniGameMode == MGMODE.Once)
        {
            SingletonBehaviour<MiniGameMain>.Instance.EndScreenConditions.wrongAnswers = amountOfWrongAnswers;
        }

        if (OnCombo_Reset != null) { OnCombo_Reset(); }

        if (OnTimer_Decrease != null) { OnTimer_Decrease(); }

        if (OnEffectsPlay != null) { OnEffectsPlay(new TEffectsStruct(EFFECT.WrongAnswer, 0)); }

        if (MiniGameMain.MiniGameType == MGTYPE.Chord_Tap)
        {
            StartCoroutine(NewChordInSec());
        }
    }

    // This is use for only taping
    IEnumerator NewChordInSec()
    {
        // The one-second delay keeps the wrong-answer feedback on screen before the next chord
        // replaces it.
        yield return new WaitForSeconds(1);

        NewChord();
    }

    // ///////////////////////////////// Parameters

    public int GetAmountOfTimes()
    {
        // Raw setting: a value below 1 means the whole list is played, and any other value is the
        // number of correct answers needed.
        return miniGameMain.ScriptInfo.TimesToPlayInOnceAndPractice;
    }

    public List<QTablature> GetListOfTablaturesParameter()
    {
        // In Combo, returns a new list holding only the chords in play (the first
        // amountOfChordPresentedAlready). Other modes return ListOfTablatures untrimmed.
        if (MiniGameMain.MiniGameMode == MGMODE.Combo)
        {
            List<QTablature> newList = new List<QTablature>();
            newList.AddRange(miniGameMain.ListOfTablatures);
            newList.RemoveRange(amountOfChordPresentedAlready, miniGameMain.ListOfTablatures.Count - amountOfChordPresentedAlready);
            return newList;
        }
        else
        {
            return miniGameMain.ListOfTablatures;
        }
    }

    public List<TSheet> GetListOfSheetsParameter()
    {
        // Same trimming rule as the tablature getter, applied to sheets.
        if (MiniGameMain.MiniGameMode == MGMODE.Combo)
        {
            List<TSheet> newList = new List<TSheet>();
            newList.AddRange(miniGameMain.ListOfSheets);
            newList.RemoveRange(amountOfChordPresentedAlready, miniGameMain.ListOfSheets.Count - amountOfChordPresentedAlready);
            return newList;
        }
        else
        {
            return miniGameMain.ListOfSheets;
        }
    }

    public List<string> GetListOfChoosesParameter()
    {
        // Returns ListOfNames as given; the deduplicated form comes from
        // GetListOfUniqueNamesValue.
        return miniGameMain.ListOfNames;
    }

    public List<TRound> GetListOfRoundsParameter()
    {
        return miniGameMain.ListOfRounds;
    }

    public List<TQuiz> GetListOfQuizParameter()
    {
        return miniGameMain.ListOfQuiz;
    }

    public bool GetShowFakeParameter()
    {
        return miniGameMain.ShowFakeChords;
    }

    public List<string> GetListOfUniqueNamesValue()
    {
        // Returns the field itself, which NewLevel clears and refills in place.
        return listOfUniqueNames;
    }

    public List<string> GetListOfUniqueDisplayNamesValue()
    {
        return listOfUniqueDisplayNames;
    }

    public int GetLevelValue()
    {
        // -1 before the first NewLevel. In Round mode it indexes ListOfRounds, and it equals the
        // rounds count once the session has ended.
        return level;
    }

    public int GetAmountOfCorrectAnswersValue()
    {
        // In Round mode this counts only the current round, because NewLevel resets it.
        return amountOfCorrectAnswers;
    }

    public int GetAmountOfWrongAnswersValue()
    {
        return amountOfWrongAnswers;
    }
}
