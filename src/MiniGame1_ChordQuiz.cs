using UnityEngine;
using Random = System.Random;

/// <summary>
/// Class for Game Mode 1.
/// </summary>
public class MiniGame1_ChordQuiz : MonoBehaviour
{
    /// <summary>
    /// Delegate for playing a synth with no delay
    /// </summary>
    /// <param name="toPlay">Tablature or sheet to play</param>
    public delegate void SynthPlay<T>(T toPlay);

    /// <summary>
    /// Delegate for playing a synth with delay
    /// </summary>
    /// <param name="delay">Delay in Seconds</param>
    /// <param name="tabToPlay">Tablature To Play</param>
    public delegate void SynthPlayDelay_Tablature(float delay, MiniGame.ChordShape tabToPlay);

    /// <summary>
    /// Delegate for playing a synth with delay, but with sheet music (for Mode 4)
    /// </summary>
    /// <param name="delay">Delay in Seconds</param>
    /// <param name="sheetToPlay">Sheet To Play</param>
    public delegate void SynthPlayDelay_Sheet(float delay, MiniGame.SheetNotes sheetToPlay);

    /// <summary>
    /// Event for launching the playing of a synth with no delay.
    /// </summary>
    public static event SynthPlay<MiniGame.ChordShape> OnPlaySynth_Tablature;

    /// <summary>
    /// Event for launching the playing of a synth with no delay, but with sheet music (for Mode 4).
    /// </summary>
    public static event SynthPlay<MiniGame.SheetNotes> OnPlaySynth_Sheet;

    /// <summary>
    /// Event for launching the playing of a synth with delay.
    /// </summary>
    public static event SynthPlayDelay_Tablature OnPlaySynthDelay_Tablature;

    /// <summary>
    /// Event for launching the playing of a synth with delay, but with sheet music (for Mode 4).
    /// </summary>
    public static event SynthPlayDelay_Sheet OnPlaySynthDelay_Sheet;

    /// <summary>
    /// Delegate for calling methods when the user gives the right or the wrong answer.
    /// </summary>
    public delegate void Answer();

    /// <summary>
    /// Event for when the user gives the right answer.
    /// </summary>
    public static event Answer OnCorrectAnswer;

    /// <summary>
    /// Event for changing the circle color
    /// </summary>
    public static event Answer OnCorrectCircle;

    /// <summary>
    /// Event for when the user gives the wrong answer.
    /// </summary>
    public static event Answer OnWrongAnswer;

    /// <summary>
    /// Delegate for changing the tablature.
    /// </summary>
    public delegate void ChangeTablature<T>(T myTablature);

    /// <summary>
    /// Event for changing the tablature.
    /// </summary>
    public static event ChangeTablature<MiniGame.ChordShape> OnChangeTablature;

    /// <summary>
    /// Event for changing the sheet - For Mode 4.
    /// </summary>
    public static event ChangeTablature<MiniGame.SheetNotes> OnChangeSheet;

    /// <summary>
    /// Delegate for changing the buttons.
    /// </summary>
    public delegate void ChangeButtons<T>(T buttons);

    /// <summary>
    /// Event for changing the buttons.
    /// </summary>
    public static event ChangeButtons<MiniGame.ChordNameChoice> OnChangeButtons;

    /// <summary>
    /// Buttons at the bottom of the screen where the user selects the chord.
    /// </summary>
    public GameObject buttonsGO;

    /// <summary>
    /// Reference to the General Logic behind all modes.
    /// </summary>
    private MiniGameGeneralLogic miniGameGeneralLogic;

    /// <summary>
    /// Reference to MiniGameNewChord class.
    /// </summary>
    private MiniGameNewChord miniGameNewChord;
    
    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        // These events are static, so the handlers stay attached until OnDestroy removes the same
        // five.
        MiniGameButtons.OnButtons_PressedCorrect += CorrectAnswer;
        MiniGameButtons.OnButtons_PressedWrong += WrongAnswer;

        MiniGameGeneralLogic.OnNewTablature += GenerateNewTablature;
        MiniGameGeneralLogic.OnNewSheet += GenerateNewSheet;
        MiniGameGeneralLogic.OnNewLevel += NewLevel;
    }

    /// <summary>
    /// OnDestroy is called when the MonoBehaviour will be destroyed.
    /// </summary>
    private void OnDestroy()
    {
        MiniGameButtons.OnButtons_PressedCorrect -= CorrectAnswer;
        MiniGameButtons.OnButtons_PressedWrong -= WrongAnswer;

        MiniGameGeneralLogic.OnNewTablature -= GenerateNewTablature;
        MiniGameGeneralLogic.OnNewSheet -= GenerateNewSheet;
        MiniGameGeneralLogic.OnNewLevel -= NewLevel;
    }

    /// <summary>
    /// Method for initializing the Minigame, it generates new components as well.
    /// </summary>
    /// <param name="generalLogic">Reference to the General Logic behind all modes.</param>
    public void Init(MiniGameGeneralLogic generalLogic)
    {
        // Init must run before the level, tablature or sheet events fire, because their handlers
        // use miniGameNewChord.
        miniGameGeneralLogic = generalLogic;
        miniGameNewChord = gameObject.AddComponent<MiniGameNewChord>();
        miniGameNewChord.Init(miniGameGeneralLogic);
        // The buttons are placed under the sibling object named by MiniGame.pathBottom.
        var buttons = Instantiate(buttonsGO);
        buttons.transform.parent = transform.Find("../" + MiniGame.pathBottom).transform;
        // Multiplying by 1f forces float division. Screens whose ratio lies between 1.3 and 1.35,
        // such as 1024 by 768 (1.333), get buttons scaled to 0.85.
        var aspectRatio = (Screen.width / ((Screen.height * 1f)));
        if (aspectRatio < 1.35f && aspectRatio > 1.3f)
        {
            buttons.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
        }
        else
        {
            buttons.transform.localScale = Vector3.one;
        }

        // The position is zeroed after parenting, so the buttons sit at the origin of the bottom
        // object.
        buttons.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Method to reset the Minigame, it resets the Chord Quiz Logic.
    /// </summary>
    private void ResetGame()
    {
        miniGameNewChord.Reset();
    }

    /// <summary>
    /// Method to generate a new level.
    /// </summary>
    private void NewLevel()
    {        
        miniGameNewChord.NewLevel();
    }

    /// <summary>
    /// Method for when the user gets the correct answer.
    /// </summary>
    private void CorrectAnswer()
    {
        // OnCorrectAnswer always fires before OnCorrectCircle.
        if (OnCorrectAnswer != null)
        {
            OnCorrectAnswer();   
        }

        if (OnCorrectCircle != null)
        {
            OnCorrectCircle();
        }
    }

    /// <summary>
    /// Method for when the user gets the wrong answer.
    /// </summary>
    private void WrongAnswer()
    {
        if (OnWrongAnswer != null)
        {
            OnWrongAnswer();
        }
    }

    /// <summary>
    /// Method for generating a new tablature
    /// </summary>
    private void GenerateNewTablature()
    {
        // The new tablature is generated before any listener is told, so all of them read the same
        // CurrentTablature.
        miniGameNewChord.GenerateNewTablature();

        if (OnChangeTablature != null)
        {
            OnChangeTablature(miniGameNewChord.CurrentTablature);
        }

        if (OnChangeButtons != null)
        {
            // Round mode labels the buttons with chord names, and every other mode uses display
            // names.
            if (MiniGameMain.gameMode != MiniGame.GameMode.Round)
            {
                OnChangeButtons(new MiniGame.ChordNameChoice(miniGameNewChord.CurrentTablature.displayName, miniGameGeneralLogic.GetListOfUniqueDisplayNamesValue()));
            }
            else
            {
                OnChangeButtons(new MiniGame.ChordNameChoice(miniGameNewChord.CurrentTablature.name, miniGameGeneralLogic.GetListOfUniqueNamesValue()));
            }
        }
        
        if (OnPlaySynthDelay_Tablature != null)
        {
            // The new chord sounds 0.75 s after the change.
            OnPlaySynthDelay_Tablature(0.75f, miniGameNewChord.CurrentTablature);
        }
    }

    /// <summary>
    /// Method for generating a new sheet
    /// </summary>
    private void GenerateNewSheet()
    {
        // Same order as for a tablature, using the current sheet.
        miniGameNewChord.GenerateNewSheet();

        if (OnChangeSheet != null)
        {
            OnChangeSheet(miniGameNewChord.CurrentSheet);
        }

        if (OnChangeButtons != null)
        {
            if (MiniGameMain.gameMode != MiniGame.GameMode.Round)
            {
                OnChangeButtons(new MiniGame.ChordNameChoice(miniGameNewChord.CurrentSheet.displayName, miniGameGeneralLogic.GetListOfUniqueDisplayNamesValue()));
            }
            else
            {
                OnChangeButtons(new MiniGame.ChordNameChoice(miniGameNewChord.CurrentSheet.name, miniGameGeneralLogic.GetListOfUniqueNamesValue()));
            }
        }

        if (OnPlaySynthDelay_Sheet != null)
        {
            OnPlaySynthDelay_Sheet(0.75f, miniGameNewChord.CurrentSheet);
        }
    }
}
