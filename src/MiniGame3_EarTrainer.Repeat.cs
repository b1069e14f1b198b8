/*
 * Runs an ear-training round. Init creates a MiniGameNewChord on this GameObject and an
 * answer-button object under the bottom panel. The class then reacts to MiniGameGeneralLogic
 * requests for a new tablature, sheet or level, and to MiniGameButtons presses. For each new
 * tablature or sheet it broadcasts three things in order: the item itself, the answer buttons
 * built from that item and the logic's list of unique labels, and a request to play the item after
 * 0.75 seconds. Correct and wrong presses are only raised again as this class's static events.
 * Init must run before any of these events arrive, since the handlers use the generator and the
 * logic reference it stores.
 */
using UnityEngine;
using VXeNaPB;

public class MiniGame3_EarTrainer : MonoBehaviour
{
    #region "Public Var"

    public GameObject buttonsGO;

    #endregion


    #region "Fields"

    private MiniGameGeneralLogic miniGameGeneralLogic;
    private MiniGameNewChord miniGameNewChord;

    #endregion

    #region "Events"

    public delegate void SimpleEventHandler();
    public static event SimpleEventHandler OnCorrectAnswer;
    public static event SimpleEventHandler OnWrongAnswer;
    public static event SimpleEventHandler OnCorrectCircle;

    public delegate void EventHandler<T>(T TextContent);
    public static event EventHandler<TablatureParameter> OnChangeTablature;
    public static event EventHandler<SheetParamter> OnChangeSheet;
    public delegate void ButtonsEventHandler<T>(T TextContent);
    public static event ButtonsEventHandler<AnswerButtonParameter> OnChangeButtons;
    /// <summary>
    /// Carries a delay in seconds together with the tablature to play; the sheet variant below has
    /// the same shape.
    /// </summary>
    public delegate void DelayEventHandler(float time, TablatureParameter TablatureParam);
    public static event DelayEventHandler OnPlaySynthDelay_Tablature;
    public delegate void DelayEventHandlerSheet(float time, SheetParamter TablatureParam);
    public static event DelayEventHandlerSheet OnPlaySynthDelay_Sheet;
    public delegate void EventHandlerTablature<T>(T TablatureParam);
    public static event EventHandlerTablature<TablatureParameter> OnPlaySynth_Tablature;
    public static event EventHandlerTablature<SheetParamter> OnPlaySynth_Sheet;

    #endregion



    void Awake()
    {
        // Handlers are added here and removed in OnDestroy in matching pairs; because the events
        // are static, a handler left attached would keep firing into a destroyed component.
        MiniGameButtons.OnButtons_PressedCorrect += CorrectAnswer;
        MiniGameButtons.OnButtons_PressedWrong += WrongAnswer;

        MiniGameGeneralLogic.OnNewTablature += GenerateNewTablature;
        MiniGameGeneralLogic.OnNewSheet += GenerateNewSheet;
        MiniGameGeneralLogic.OnNewLevel += NewLevel;
    }



    void OnDestroy()
    {
        MiniGameButtons.OnButtons_PressedCorrect -= CorrectAnswer;
        MiniGameButtons.OnButtons_PressedWrong -= WrongAnswer;

        MiniGameGeneralLogic.OnNewTablature -= GenerateNewTablature;
        MiniGameGeneralLogic.OnNewSheet -= GenerateNewSheet;
        MiniGameGeneralLogic.OnNewLevel -= NewLevel;
    }



    public void Init(MiniGameGeneralLogic p_miniGameGeneralLogic)
    {
        miniGameGeneralLogic = p_miniGameGeneralLogic;

        miniGameNewChord = gameObject.AddComponent<MiniGameNewChord>();
        miniGameNewChord.Init(miniGameGeneralLogic);

        //create game object
        GameObject go = null;

        // Buttons
        go = Instantiate(buttonsGO);
        // The buttons go under the object found at "../" plus globalVar.pathBottom relative to
        // this transform; if the lookup returns null, the .transform access throws.
        go.transform.parent = transform.Find("../" + globalVar.pathBottom).transform;
        // Assigning transform.parent keeps the world position, so scale and local position are
        // reset here to place the prefab at the panel's origin at unit scale.
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
    }


    void ResetGame()
    {
        miniGameNewChord.Reset();
    }


    void NewLevel()
    {
        miniGameNewChord.NewLevel();
    }



    void CorrectAnswer()
    {
        if (OnCorrectAnswer != null)
            OnCorrectAnswer();

        if (OnCorrectCircle != null)
            OnCorrectCircle();
    }

    void WrongAnswer()
    {
        if (OnWrongAnswer != null)
            OnWrongAnswer();
    }



    void GenerateNewTablature()
    {
        miniGameNewChord.GenerateNewTablature();

        if (OnChangeTablature != null) OnChangeTablature(miniGameNewChord.CurrentTablature);

        if (OnChangeButtons != null)
        {
            // Round mode pairs the item's name with the list of unique names, and every other mode
            // pairs displayName with unique display names, so the correct answer and the choices
            // always use the same kind of label.
            if(MiniGameMain.MiniGameMode != MiniGame_GameMode.Round)
                OnChangeButtons(new AnswerButtonParameter(miniGameNewChord.CurrentTablature.displayName, miniGameGeneralLogic.GetListOfUniqueDisplayNamesValue()));
            else
                OnChangeButtons(new AnswerButtonParameter(miniGameNewChord.CurrentTablature.name, miniGameGeneralLogic.GetListOfUniqueNamesValue()));
        }

        // play current tablature with delay
        if (OnPlaySynthDelay_Tablature != null) OnPlaySynthDelay_Tablature(0.75f, miniGameNewChord.CurrentTablature);
    }

    void GenerateNewSheet()
    {
        // Follows the same order as the tablature path, but draws a sheet and passes CurrentSheet
        // throughout.
        miniGameNewChord.GenerateNewSheet();

        if (OnChangeSheet != null) OnChangeSheet(miniGameNewChord.CurrentSheet);

        if (OnChangeButtons != null)
        {            
            if (MiniGameMain.MiniGameMode != MiniGame_GameMode.Round)
                OnChangeButtons(new AnswerButtonParameter(miniGameNewChord.CurrentSheet.displayName, miniGameGeneralLogic.GetListOfUniqueDisplayNamesValue()));
            else
                OnChangeButtons(new AnswerButtonParameter(miniGameNewChord.CurrentSheet.name, miniGameGeneralLogic.GetListOfUniqueNamesValue()));            
        }

        // play current sheet with delay
        if (OnPlaySynthDelay_Sheet != null) OnPlaySynthDelay_Sheet(0.75f, miniGameNewChord.CurrentSheet);
    }
}
