/*
 * Bridges the chord mini-game to a MiniGameEvaluator. It tracks the current tablature or sheet
 * from static game events, loads it into the evaluator as fret or MIDI data, and answers the
 * evaluator's client callbacks. A single evaluate flag gates ShouldEvaluate: pause, end-screen and
 * correct-answer events clear it, and it is set again on resume or 0.3 seconds after
 * StartEvaluatingNewChord. Init must supply the record and WelEvaluator before injection calls
 * Initialize, because the evaluator is built only when welObject is already set. Correct answers
 * go to the record, and per-string levels light the record's diagram.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Zenject;
using UniRx;
using Drasaren.WelEvaluator;
using Drasaren.Musicality.Evaluation;


public class MiniGameInstrumentLogic : MonoBehaviour , MiniGameEvaluator.IClient
{
	Tablature currentTablature;
	Sheet currentSheet;
	WelEvaluator welObject;
	MiniGameEvaluator evaluator;
	MiniGameRecord miniGameRecord;

	bool evaluate;
	private IObservable<UserInputType> inputType;

	public MiniGameInstrumentLogic()
	{

	}

	private void Awake()
	{
		// The events are static, so every handler added here is removed again in OnDestroy;
		// otherwise they would keep calling into a destroyed component.
		MiniGame4_ChordPlay.OnChangeEvaluator_Tablature += SetNewTablatureToRecord;
		MiniGame4_ChordPlay.OnChangeEvaluator_Sheet += SetNewSheetToRecord;
		MiniGame4_ChordPlay.OnCorrectAnswer += PauseEvaluatingAfterCorrectAnswer;
		MiniGameMain.OnShow_PauseMenu += PauseEvaluating;

		MiniGameGeneralLogic.OnShowEndScreen += PauseEvaluating;

		MiniGameMain.OnResume_Pressed += ResumeEvaluating;


	}

	[Inject]
	public void Initialize (IObservable<UserInputType> inputType)
	{
		this.inputType = inputType;
		InitializeEvaluator ();
	}

	private void OnDestroy()
	{
		MiniGame4_ChordPlay.OnChangeEvaluator_Tablature -= SetNewTablatureToRecord;
		MiniGame4_ChordPlay.OnChangeEvaluator_Sheet -= SetNewSheetToRecord;
		MiniGame4_ChordPlay.OnCorrectAnswer -= PauseEvaluatingAfterCorrectAnswer;
		MiniGameMain.OnShow_PauseMenu -= PauseEvaluating;

		MiniGameGeneralLogic.OnShowEndScreen -= PauseEvaluating;

		MiniGameMain.OnResume_Pressed -= ResumeEvaluating;

		// Releases the evaluator built in InitializeEvaluator.
		Disposable.SafeDispose(ref evaluator);
	}
		
	public void Init(MiniGameRecord miniGameRecord, WelEvaluator welObject)
	{
		this.miniGameRecord = miniGameRecord;
		this.welObject = welObject;
	}

	// we need to initialize the evaluator here so we can subscribe at the right time and so that we can dispose of our stuff
	// if this script is disabled
	private void InitializeEvaluator()
	{
		// The evaluator check makes this build at most once; while welObject is still null nothing
		// is built.
		if (welObject != null && evaluator == null)
		{
			Instrument currentInstrument = ProfileManager.CurrentInstrument;
			// Bass divides the red mic value by 20 and every other instrument by 10, so the bass
			// limit is half that of any other instrument.
			float redLimit = VisualConstants.redMicValue / (currentInstrument == Instrument.Bass ? 20 : 10);

			evaluator = new MiniGameEvaluator( welObject, currentInstrument, redLimit, inputType, this); 
		}
	}

	#region IClient

	/// <summary>
	/// Polled by the evaluator: true only while this component is active and enabled, the evaluate
	/// flag is set and no mini-game menu is open.
	/// </summary>
	public bool ShouldEvaluate ()
	{
		return this.isActiveAndEnabled && evaluate && !MiniGameMenus.IsAnyMenuActive;
	}

	public void OnSuccess ()
    {
        // Outside practice the names are cleared, so both StartRecording methods skip reloading
        // until a new tablature or sheet event arrives; practice keeps the same chord loaded.
        if(MiniGameMain.MiniGameMode != MiniGameMode.Practice)
        {
            currentTablature.name = string.Empty;
            currentSheet.name = string.Empty;
        }
		miniGameRecord.CorrectAnswer();
	}

	public void UpdateStringLevels(EvaluatedStringLevels levelRecord, bool hasCorrectInput)
	{
		if (miniGameRecord.diagram == null)
		{
			return;
		}

		int numStrings = levelRecord.Levels.Length;

		// Highlights apply only to tablature play: not a sheet game, not showing instrument and
		// sheet, and an instrument that may use tablature.
		if(!MiniGameMain.SheetMiniGame && !MiniGameMain.Instance.ScriptInfo.ShowInstrumentAndSheet && InstrumentEx.MayUseTablature(ProfileManager.CurrentInstrument))
		{
			// A tablature named "X" (any case) lights every string with the total level, while any
			// other tablature lights each string with its own level; wrong input sends 0 to every
			// string.
			if(currentTablature.name.Equals("X", StringComparison.OrdinalIgnoreCase))
			{
				for (int i = 0; i < numStrings; i++)
				{
					miniGameRecord.diagram.Highlight(i, hasCorrectInput ? levelRecord.TotalLevel : 0f);
				}
			}
			else
			{
				for (int i = 0; i < numStrings; i++)
				{
					// Strings marked -1 in the tablature stay dark even on correct input; strings
					// must have at least as many entries as Levels.
					if (currentTablature.strings[i] != -1 && hasCorrectInput)
					{
						miniGameRecord.diagram.Highlight(i, levelRecord.Levels[i]);
					}
					else
					{
						miniGameRecord.diagram.Highlight(i, 0f);
					}
				}
			}
		}
	}
	#endregion

	#region Gameplay

	void SetNewTablatureToRecord(Tablature tab)
	{
		this.currentTablature = tab;
	}

	void SetNewSheetToRecord(Sheet sheet)
	{
		this.currentSheet = sheet;
	}

	public void StartEvaluatingNewChord()
	{	
		// Sheet data is used for sheet games, instrument-and-sheet views and bass; guitar, drums
		// and piano load tablature; any other instrument loads nothing but still resumes.
		if (MiniGameMain.SheetMiniGame || MiniGameMain.Instance.ScriptInfo.ShowInstrumentAndSheet || ProfileManager.CurrentInstrument == Instrument.Bass)
		{
			StartRecording_NewSheet();
		}
		else if (ProfileManager.CurrentInstrument == Instrument.Guitar || ProfileManager.CurrentInstrument == Instrument.Drums || ProfileManager.CurrentInstrument == Instrument.Piano)
		{
			StartRecording_NewTablature();
		}

		// Evaluation resumes 0.3 seconds later through ResumeEvaluator.
		StartCoroutine(ResumeEvaluator());
    }

	void PauseEvaluating()
	{
		evaluate = false;
	}
	// After a correct answer we should start recording again after a little awaiting time so that we don't start
	// recording right away while getting a green ball - since that could cause false positives.
	void PauseEvaluatingAfterCorrectAnswer()
	{
		if (MiniGameMain.MiniGameMode != MiniGameMode.Practice)
		{
			evaluate = false;
		}
	}

	#endregion

	IEnumerator ResumeEvaluator()
	{
		yield return new WaitForSeconds(0.3f);
		ResumeEvaluating();
	}

	void ResumeEvaluating()
	{
		evaluate = true;
	}

	private void StartRecording_NewTablature()
	{
		// An empty name means no tablature was set or OnSuccess cleared it.
		if (string.IsNullOrEmpty(currentTablature.name))
		{
			return;
		}

		// Frets are mapped before loading and keyed by the tablature name; the WelStringsObject
		// call then reports that the exercise definition changed.
		evaluator.LoadFretData(currentTablature.MapToMicofrets(), currentTablature.name);

		WelStringsObject.SetExerciseParameter(WelStringsObject.ParameterState.ExerciseDefinitionChanged, this, null);
	}

	private void StartRecording_NewSheet()
	{
		if (string.IsNullOrEmpty(currentSheet.name))
		{
			return;
		}

		// Fixed at six slots: with 4 notes, slots 4 and 5 get -1, and notes past the sixth are
		// dropped.
		sbyte[] Sheet = new sbyte[6];

		for (int i = 0; i < Sheet.Length; i++)
		{
			if (currentSheet.notes.Length > i)
			{
				Sheet[i] = (sbyte)Exercise.ConvertNoteArrayToID(currentSheet.notes[i].name, currentSheet.notes[i].octave, currentSheet.notes[i].extra);
			}
			else
			{
				Sheet[i] = -1;
			}
		}

		// Tracks are set up as bass whatever the current instrument, before the MIDI data is
		// loaded.
		WelEvaluationConfigExtensions.SetExerciseTracks(welObject, Instrument.Bass);
		evaluator.LoadMidiData(Sheet, currentSheet.name);
    }
}
