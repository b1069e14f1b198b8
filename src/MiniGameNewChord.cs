using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the next chord of a mini-game. The chord games add it as a component, hand it the general
/// logic, and read the drawn chord from CurrentTablature or CurrentSheet. Each level refills the
/// pool from the general logic; a chord drawn is taken out of the pool, and AddCurrentTablature
/// puts the current one back (Once mode asks a missed chord again).
/// </summary>
public class MiniGameNewChord : MonoBehaviour
{
    public delegate void PrepareAction();

    /// <summary>Raised when a new chord is drawn, so the correct circle shows its OK state.</summary>
    public static event PrepareAction OnPrepareCorrectCircle_Ok;

    public MiniGame.ChordShape CurrentTablature { get; private set; }

    public MiniGame.SheetNotes CurrentSheet { get; set; }

    private MiniGameGeneralLogic miniGameGeneralLogic;
    private readonly List<MiniGame.ChordShape> tablatures = new List<MiniGame.ChordShape>();
    private readonly List<MiniGame.SheetNotes> sheets = new List<MiniGame.SheetNotes>();
    private readonly System.Random rnd = new System.Random();

    public void Init(MiniGameGeneralLogic generalLogic)
    {
        miniGameGeneralLogic = generalLogic;
    }

    /// <summary>Empties the pools; the next draw refills them.</summary>
    public void Reset()
    {
        tablatures.Clear();
        sheets.Clear();
    }

    public void NewLevel()
    {
        Reset();
        Fill();
    }

    public void GenerateNewTablature()
    {
        if (tablatures.Count == 0)
            Fill();
        if (tablatures.Count == 0)
            return;
        int index = rnd.Next(tablatures.Count);
        CurrentTablature = tablatures[index];
        tablatures.RemoveAt(index);
        PrepareCorrectCircle();
    }

    public void GenerateNewSheet()
    {
        if (sheets.Count == 0)
            Fill();
        if (sheets.Count == 0)
            return;
        int index = rnd.Next(sheets.Count);
        CurrentSheet = sheets[index];
        sheets.RemoveAt(index);
        PrepareCorrectCircle();
    }

    public void AddCurrentTablature()
    {
        tablatures.Add(CurrentTablature);
    }

    /// <summary>
    /// Once and Practice ask each chord the set number of times; the other modes once a pass.
    /// </summary>
    private void Fill()
    {
        if (miniGameGeneralLogic == null)
            return;
        int times = 1;
        if (MiniGameMain.gameMode == MiniGame.GameMode.Once || MiniGameMain.gameMode == MiniGame.GameMode.Practice)
            times = Mathf.Max(1, miniGameGeneralLogic.GetAmountOfTimes());
        for (int i = 0; i < times; i++)
        {
            tablatures.AddRange(miniGameGeneralLogic.GetListOfTablaturesParameter());
            sheets.AddRange(miniGameGeneralLogic.GetListOfSheetsParameter());
        }
    }

    private static void PrepareCorrectCircle()
    {
        if (OnPrepareCorrectCircle_Ok != null)
            OnPrepareCorrectCircle_Ok();
    }
}
