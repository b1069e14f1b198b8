/*
 * Runs a chord-playing round in which a MiniGameRecord object created by this class judges the
 * player's input; a good result comes back through MiniGameRecord.OnEvaluatedGood. Zenject calls
 * Initialize with the container and the MIDI availability. Init then builds several objects: the
 * chord generator, the injected record object, a micLevelGO clone that exists only while MIDI is
 * disabled, and either a next button or a tip object depending on mode. For each new tablature or
 * sheet, the class broadcasts what to display and what to evaluate, then signals that evaluation
 * of the new chord begins. Init needs Initialize to have run first, since it uses midiStatus and
 * diContainer.
 */
using UnityEngine;
using VXeNaPB;
using Zenject;
using UniRx;

public class MiniGame4_ChordPlay : MonoBehaviour
{
    #region "Public Var"

    public GameObject tipGO;
    public GameObject nextButtonGO;
    public GameObject micLevelGO;

    #endregion

    /// <summary>
    /// Holds the live micLevelGO clone, or null when there is none; the subscription in Init checks
    /// it so it never creates a second clone or destroys one twice.
    /// </summary>
    private GameObject micLevelClone;

    private MidiAvailability midiStatus;

    #region "Fields"

    private MiniGameGeneralLogic miniGameGeneralLogic;
    private MiniGameNewChord miniGameNewChord;

    DiContainer diContainer;

    #endregion

    #region "Events"
    public delegate void EventHandler();
    public static event EventHandler OnCorrectAnswer;
    public static event EventHandler OnCorrectCircle;

    public delegate void EventHandler<T>(T TextContent);
    public static event EventHandler<TablatureParameter> OnChangeTablature;
    public static event EventHandler<SheetParamter> OnChangeSheet;
    public delegate void EvaluatorEventHandler<T>(T TextContent);
    public static event EvaluatorEventHandler<TablatureParameter> OnChangeEvaluator_Tablature;
    public static event EvaluatorEventHandler<SheetParamter> OnChangeEvaluator_Sheet;

    public static event EventHandler OnStartEvaluatingNewChord;
    #endregion

    void Awake()
    {
        MiniGameRecord.OnEvaluatedGood += CorrectAnswer;

        MiniGameGeneralLogic.OnNewTablature += GenerateNewTablature;
        MiniGameGeneralLogic.OnNewSheet += GenerateNewSheet;
        MiniGameGeneralLogic.OnNewLevel += NewLevel;
    }

    /// <summary>
    /// Called through Zenject injection; the stored container is used later in Init to inject the
    /// MiniGameRecord object.
    /// </summary>
    [Inject]
    public void Initialize(DiContainer container, MidiAvailability midiStatus)
    {
        diContainer = container;
        this.midiStatus = midiStatus;
    }

    void OnDestroy()
    {
        MiniGameRecord.OnEvaluatedGood -= CorrectAnswer;

        MiniGameGeneralLogic.OnNewTablature -= GenerateNewTablature;
        MiniGameGeneralLogic.OnNewSheet -= GenerateNewSheet;
        MiniGameGeneralLogic.OnNewLevel -= NewLevel;
    }



    public void Init(MiniGameGeneralLogic p_miniGameGeneralLogic)
    {
        miniGameGeneralLogic = p_miniGameGeneralLogic;

        miniGameNewChord = gameObject.AddComponent<MiniGameNewChord>();
        miniGameNewChord.Init(miniGameGeneralLogic);

        // Negate turns MidiEnabled into a midi-disabled stream. A true value creates the clone
        // only if none exists, and a false value destroys it only if one exists, so repeated equal
        // values do nothing. AddTo(this) ties the subscription's disposal to this component.
        midiStatus.MidiEnabled.Negate()
            .Subscribe(midiDisabled => {
                if(midiDisabled && micLevelClone == null)
                {
                    micLevelClone = Instantiate(micLevelGO, transform.Find("../" + globalVar.pathLeft).transform);
                }

                if(!midiDisabled && micLevelClone != null)
                {
                    Destroy(micLevelClone);
                    // Destroy is deferred to the end of the frame, so the field is cleared now;
                    // that way the next value already sees no clone.
                    micLevelClone = null;
                }
            }).AddTo(this);       

        // ADD COMPONENT
        GameObject go = new GameObject("MiniGameRecord");
        // The record object becomes a sibling of this one under the same parent.
        go.transform.parent = transform.parent;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        go.AddComponent<MiniGameRecord>();
        // Runs Zenject injection on the new object's components, which must happen after
        // MiniGameRecord has been added so that it receives its dependencies.
        diContainer.InjectGameObject(go);

        // Practice mode gets the next button 200 units up; every other mode gets the tip object
        // 220 units up, both under the bottom panel.
        if(MiniGameMain.MiniGameMode == MiniGame_GameMode.Practice)
        {
            go = Instantiate(nextButtonGO);
            go.transform.parent = transform.Find("../" + globalVar.pathBottom).transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(0, 200, 0);
        }
        else
        {
            go = Instantiate(tipGO);
            go.transform.parent = transform.Find("../" + globalVar.pathBottom).transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(0, 220, 0);
        }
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

        // Outside Practice, a good evaluation also raises OnCorrectCircle; in Practice only
        // OnCorrectAnswer fires.
        if (MiniGameMain.MiniGameMode != MiniGame_GameMode.Practice)
        {
            if (OnCorrectCircle != null)
                OnCorrectCircle();
        }
    }



    void GenerateNewTablature()
    {
        miniGameNewChord.GenerateNewTablature();

        // When ShowInstrumentAndSheet is set, the tablature is converted to a sheet from its name,
        // display name, first fret and strings, and that sheet replaces CurrentSheet; the display
        // and evaluator then receive the sheet instead of the tablature.
        if (SingletonBehaviour<MiniGameMain>.Instance.ScriptInfo.ShowInstrumentAndSheet)
            miniGameNewChord.CurrentSheet = TablatureParameter.ToSheetParameter(miniGameNewChord.CurrentTablature.name, miniGameNewChord.CurrentTablature.displayName, miniGameNewChord.CurrentTablature.firstFret, miniGameNewChord.CurrentTablature.strings);

        if (!SingletonBehaviour<MiniGameMain>.Instance.ScriptInfo.ShowInstrumentAndSheet)
        {
            if (OnChangeTablature != null) OnChangeTablature(miniGameNewChord.CurrentTablature);
            if (OnChangeEvaluator_Tablature != null) OnChangeEvaluator_Tablature(miniGameNewChord.CurrentTablature);
        }
        else
        {
            if (OnChangeSheet != null) OnChangeSheet(miniGameNewChord.CurrentSheet);
            if (OnChangeEvaluator_Sheet != null) OnChangeEvaluator_Sheet(miniGameNewChord.CurrentSheet);
        }

        // Raised last, after both the display and the evaluator have the new chord.
        if (OnStartEvaluatingNewChord != null) OnStartEvaluatingNewChord();
    }

    void GenerateNewSheet()
    {
        // Sheet requests skip the conversion and always send the sheet to both the display and the
        // evaluator.
        miniGameNewChord.GenerateNewSheet();

        if (OnChangeSheet != null) OnChangeSheet(miniGameNewChord.CurrentSheet);
        if (OnChangeEvaluator_Sheet != null) OnChangeEvaluator_Sheet(miniGameNewChord.CurrentSheet);

        if (OnStartEvaluatingNewChord != null) OnStartEvaluatingNewChord();
    }
}
