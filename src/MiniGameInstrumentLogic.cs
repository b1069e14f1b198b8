/*
 * Connects the chord-playing mini-game to a pitch evaluator and acts as that evaluator's client.
 * Static game events supply the current chord shape or sheet notes and pause or resume scoring.
 * Init builds one MiniGameEvaluator. StartEvaluatingNewChord loads the current target into it as
 * fret or MIDI data, passes the returned event ids to the exercise song, and re-enables evaluation
 * after a short delay. ShouldEvaluate, UpdateStringLevels and OnSuccess are the client callbacks:
 * they gate scoring, drive the fret-diagram highlights and record a correct answer.
 */
using Drasaren.WelEvaluator;
using System;
using System.Collections;
using UniRx;
using UnityEngine;


public class MiniGameInstrumentLogic : MonoBehaviour, MiniGameEvaluator.IClient
{
    /// <summary>
    /// Replaced on each tablature event. Outside practice mode OnSuccess empties its name, so
    /// StartRecording_NewTablature does nothing until a new shape arrives.
    /// </summary>
    private MiniGame.ChordShape currentTablature;
    private ExerciseSong exerSong;
    private MiniGameEvaluator evaluator;
    private MiniGameRecord miniGameRecord;
    /// <summary>
    /// Starts false and is set true only by ResumeEvaluating. It is one of the three conditions in
    /// ShouldEvaluate.
    /// </summary>
    private bool evaluate;
    private MiniGame.SheetNotes currentSheet;
    private WelEvaluator welObject;

    #region MonoBehaviour

    /// <summary>
    /// The handlers are attached to static events, so OnDestroy must remove each one; otherwise the
    /// events keep calling into a destroyed component.
    /// </summary>
    private void Awake()
    {
        MiniGame4_ChordPlay.OnChangeEvaluator_Tablature += SetNewTablatureToRecord;
        MiniGame4_ChordPlay.OnChangeEvaluator_Sheet += SetNewSheetToRecord;
        MiniGame4_ChordPlay.OnCorrectAnswer += PauseEvaluatingAfterCorrectAnswer;

        MiniGameMain.OnShow_PauseMenu += PauseEvaluating;
        MiniGameGeneralLogic.OnShowEndScreen += PauseEvaluating;
        MiniGamePauseMenu.OnResume_Pressed += ResumeEvaluating;
    }

    private void OnDestroy()
    {
        MiniGame4_ChordPlay.OnChangeEvaluator_Tablature -= SetNewTablatureToRecord;
        MiniGame4_ChordPlay.OnChangeEvaluator_Sheet -= SetNewSheetToRecord;
        MiniGame4_ChordPlay.OnCorrectAnswer -= PauseEvaluatingAfterCorrectAnswer;

        MiniGameMain.OnShow_PauseMenu -= PauseEvaluating;
        MiniGameGeneralLogic.OnShowEndScreen -= PauseEvaluating;
        MiniGamePauseMenu.OnResume_Pressed -= ResumeEvaluating;

        Disposable.SafeDispose(ref evaluator);
    }

    #endregion

    /// <summary>
    /// StartEvaluatingNewChord uses evaluator, exerSong and welObject, so this must run first.
    /// </summary>
    public void Init(MiniGameRecord miniGameRecord, ExerciseSong exerciseSong, WelEvaluator welEvaluator)
    {
        this.miniGameRecord = miniGameRecord;
        exerSong = exerciseSong;
        welObject = welEvaluator;
        InitializeEvaluator();
    }

    private void InitializeEvaluator()
    {
        // Builds the evaluator at most once. A null welEvaluator leaves evaluator null.
        if (welObject != null
            && evaluator == null)
        {
            var instrument = MiniGameMain.syllabus;
            // The mic threshold is the shared red level divided by 20 for piano and by 10 for
            // every other instrument.
            var micThreshold = MiniGame.redMicValue / (instrument == Instrument.Piano ? 20 : 10);
            evaluator = new MiniGameEvaluator(welObject, instrument, micThreshold, Observable.Return(exerSong.InputType), this);
        }
    }

    #region Client

    /// <summary>
    /// All three must hold: the component is active, evaluation has been resumed, and no mini-game
    /// menu is open.
    /// </summary>
    public bool ShouldEvaluate()
    {
        return isActiveAndEnabled && evaluate && !MiniGameMenus.IsAnyMenuActive;
    }

    /// <summary>
    /// Outside practice mode the target names are cleared, so the same chord or sheet is not loaded
    /// again. Practice keeps them, so the same target can be scored repeatedly.
    /// </summary>
    public void OnSuccess()
    {
        if (MiniGameMain.gameMode != MiniGame.GameMode.Practice)
        {
            currentTablature.name = string.Empty;
            currentSheet.name = string.Empty;
        }
        miniGameRecord.CorrectAnswer();
    }

    /// <summary>
    /// Does nothing when the record has no diagram, or in sheet or combined views, or for
    /// instruments that may not use tablature.
    /// </summary>
    public void UpdateStringLevels(EvaluatedStringLevels _stringLevels, bool report)
    {
        if (miniGameRecord.diagram == null)
        {
            return;
        }

        var n = _stringLevels.Levels.Length;
        // show tablature with coloured bars only when not in sheet maingame gameplay
        if (!MiniGameMain.sheetMiniGame && !MiniGameMain.showInstrumentAndSheet && InstrumentEx.MayUseTablature(MiniGameMain.syllabus))
        {
            // With a name of "X" (case ignored), every bar shows the overall level, or 0 when
            // report is false.
            if (currentTablature.name.Equals("X", StringComparison.OrdinalIgnoreCase))
            {
                for (var f = 0; f < n; f++)
                {
                    miniGameRecord.diagram.Highlight(f, report ? _stringLevels.TotalLevel : 0.0f);
                }
            }

            else
            {
                for (var f = 0; f < n; f++)
                {
                    // A string value of -1 marks a string outside the shape; it always shows 0.
                    // Every index below the level count must exist in the strings array.
                    if (currentTablature.strings[f] != -1 && report)
                    {
                        miniGameRecord.diagram.Highlight(f, _stringLevels.Levels[f]);
                    }

                    else
                    {
                        miniGameRecord.diagram.Highlight(f, 0.0f);
                    }
                }
            }
        }
    }

    #endregion

    #region Events

    private void SetNewTablatureToRecord(MiniGame.ChordShape tablature)
    {
        currentTablature = tablature;
    }

    private void SetNewSheetToRecord(MiniGame.SheetNotes sheet)
    {
        currentSheet = sheet;
    }

    /// <summary>
    /// Sheet mode, the combined view and piano all load sheet notes. Guitar, ukulele and bass load
    /// tablature. Any other instrument loads nothing, yet evaluation still resumes after the delay.
    /// </summary>
    public void StartEvaluatingNewChord()
    {
        if(MiniGameMain.sheetMiniGame
           || MiniGameMain.showInstrumentAndSheet
           || MiniGameMain.syllabus == Instrument.Piano)
        {
            StartRecording_NewSheet();
        }

        else if (MiniGameMain.syllabus == Instrument.Guitar
                 || MiniGameMain.syllabus == Instrument.Ukulele
                 || MiniGameMain.syllabus == Instrument.Bass)
        {
            StartRecording_NewTablature();
        }

        StartCoroutine(ResumeEvaluator());
    }

    private void PauseEvaluating()
    {
        evaluate = false;
    }

    /// <summary>
    /// In practice mode scoring continues after a correct answer.
    /// </summary>
    private void PauseEvaluatingAfterCorrectAnswer()
    {
        if (MiniGameMain.gameMode != MiniGame.GameMode.Practice)
        {
            evaluate = false;
        }
    }

    /// <summary>
    /// Re-enables scoring 0.3 seconds after a new target is loaded.
    /// </summary>
    private IEnumerator ResumeEvaluator()
    {
        yield return new WaitForSeconds(0.3f);
        ResumeEvaluating();
    }

    private void ResumeEvaluating()
    {
        evaluate = true;
    }

    #endregion

    #region Functionality

    private void StartRecording_NewTablature()
    {
        // An empty name means no target, or one already cleared by OnSuccess.
        if (string.IsNullOrEmpty(currentTablature.name))
        {
            return;
        }
        var eventIds = evaluator.LoadFretData(currentTablature.GetFrets(), currentTablature.name);
        exerSong.SetEventIdsToEvaluate(eventIds);
        // Announces the new fret target globally. The sheet path below sends no such event.
        GlobalEventSystem.SendEvent(GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged, this, null);
    }

    private void StartRecording_NewSheet()
    {
        if (string.IsNullOrEmpty(currentSheet.name))
        {
            return;
        }
        // Always six slots. Extra notes are dropped and missing ones are set to -1: three notes
        // give [m0, m1, m2, -1, -1, -1].
        var midiNotes = new sbyte[6];
        for (var k = 0; k < midiNotes.Length; k++)
        {
            if (currentSheet.notes.Length > k)
            {
                midiNotes[k] = (sbyte)MiniGame.NoteToMidi(currentSheet.notes[k].name, currentSheet.notes[k].octave, currentSheet.notes[k].extra);
                continue;
            }
            midiNotes[k] = -1;
        }
        // Sheet notes are always evaluated as piano, whatever the selected instrument.
        welObject.SetEvaluatedInstrument(Instrument.Piano);
        var eventIds = evaluator.LoadMidiData(midiNotes, currentSheet.name);
        exerSong.SetEventIdsToEvaluate(eventIds);
    }

    #endregion
}
