/*
 * Relays a tap-chord round between the shared game logic and its listeners. Handlers registered in
 * Awake take events from MiniGameGeneralLogic and MiniGame_Tap and pass them to a MiniGameNewChord
 * created in Init. Results are then raised again through this class's static events. Init must run
 * before the first new-tablature or new-level event, because those handlers use the generator it
 * creates.
 */
using UnityEngine;
using VXeNaPB;

public class MiniGame2_TapChord : MonoBehaviour
{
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

    #endregion

    void Awake()
    {
        // These are static events, so each subscription is undone in OnDestroy; a handler left
        // attached would keep calling into a destroyed component.
        MiniGameGeneralLogic.OnNewTablature += GenerateNewChord;
        MiniGameGeneralLogic.OnNewLevel += NewLevel;
        MiniGame_Tap.OnCorrectAnswer += CorrectAnswer;
        MiniGame_Tap.OnWrongAnswer += WrongAnswer;
    }



    void OnDestroy()
    {
        MiniGameGeneralLogic.OnNewTablature -= GenerateNewChord;
        MiniGameGeneralLogic.OnNewLevel -= NewLevel;
        MiniGame_Tap.OnCorrectAnswer -= CorrectAnswer;
        MiniGame_Tap.OnWrongAnswer -= WrongAnswer;
    }



    public void Init(MiniGameGeneralLogic p_miniGameGeneralLogic)
    {
        miniGameGeneralLogic = p_miniGameGeneralLogic;

        // The generator is added as a component on this same GameObject, so it is destroyed
        // together with it.
        miniGameNewChord = gameObject.AddComponent<MiniGameNewChord>();
        miniGameNewChord.Init(miniGameGeneralLogic);
    }


    void ResetGame()
    {
        miniGameNewChord.Reset();
    }


    void NewLevel()
    {
        miniGameNewChord.NewLevel();
    }


    /// <summary>
    /// Raises the correct-answer event before the circle event; each null check skips an event that
    /// has no listeners.
    /// </summary>
    void CorrectAnswer()
    {
        if (OnCorrectAnswer != null)
            OnCorrectAnswer();

        if (OnCorrectCircle != null)
            OnCorrectCircle();
    }



    void WrongAnswer()
    {
        // Only in Once mode is the current tablature handed back to the generator, and this
        // happens before listeners hear of the wrong answer.
        if (MiniGameMain.MiniGameMode == MiniGame_GameMode.Once)
            miniGameNewChord.AddCurrentTablature();

        if (OnWrongAnswer != null)
            OnWrongAnswer();
    }



    void GenerateNewChord()
    {
        miniGameNewChord.GenerateNewTablature();

        // Listeners get the tablature just generated; reading CurrentTablature before
        // GenerateNewTablature would pass the previous one.
        if (OnChangeTablature != null) OnChangeTablature(miniGameNewChord.CurrentTablature);
    }

}
