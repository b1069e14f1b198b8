/*
 * Sets up chord evaluation and announces correct answers. For Chord_Play games, Awake gets the
 * exercise song and its WelEvaluator, passes both to an added MiniGameInstrumentLogic, and
 * configures the evaluator for the current instrument. When neither sheet mode nor the
 * instrument-and-sheet view is active, it also finds the fretboard diagram for that instrument.
 * Each OnStartEvaluatingNewChord event is forwarded to the instrument logic, and CorrectAnswer
 * raises OnEvaluatedGood.
 */
using UnityEngine;

using Drasaren.WelEvaluator;
using LanleTor;

public class MiniGameRecord : MonoBehaviour 
{
	private ExerciseSong exerSong;
	private WelEvaluator welObject;
	public MiniGameMain miniGameMain;
	private MiniGameInstrumentLogic miniGameInstrumentLogic;
	
	public MiniGame_Fretboard diagram;
	
	public delegate void OnEvaluatedWelAnswerGood();
	public static event OnEvaluatedWelAnswerGood OnEvaluatedGood;
	
	private void Awake()
	{
		miniGameMain = MiniGameMain.Instance;
		
		if(MiniGameMain.gameType == MiniGame.Content.Chord_Play)
		{
			miniGameInstrumentLogic = gameObject.AddMissingComponent<MiniGameInstrumentLogic>();
			// InitMic has to run before Init so the logic receives the song and evaluator rather
			// than nulls.
			InitMic();
			miniGameInstrumentLogic.Init(this, exerSong, welObject);
		}

		// welObject stays null outside Chord_Play or when no exercise song exists, and then the
		// evaluator setup is skipped.
		if(welObject != null)
		{
			welObject.SetEvaluatedInstrument(MiniGameMain.syllabus);
			welObject.SetOpenStringMidiNotes(MiniGameMain.syllabus.GetStandardOpenStringNotes(), -1);
		}

		if(!MiniGameMain.sheetMiniGame && !MiniGameMain.showInstrumentAndSheet)
		{
			if(MiniGameMain.syllabus == Instrument.Guitar)
			{
				// In the mgp view the guitar gets no diagram; Piano never enters this branch and
				// leaves the field as it is.
				if(!MiniGameMain.mgpView)
					diagram = transform.Find("../" + MiniGame.pathTop + "/Fretboard_Guitar(Clone)").GetComponent<MiniGame_Fretboard>();
				else
					diagram = null;
			}			
			else if(MiniGameMain.syllabus == Instrument.Ukulele)
			{
				diagram = transform.Find("../" + MiniGame.pathTop + "/Fretboard_Ukulele(Clone)").GetComponent<MiniGame_Fretboard>();
			}
			else if(MiniGameMain.syllabus == Instrument.Bass)
			{
				diagram = transform.Find("../" + MiniGame.pathTop + "/Fretboard_Bass(Clone)").GetComponent<MiniGame_Fretboard>();
			}
		}
		
		MiniGame4_ChordPlay.OnStartEvaluatingNewChord += StartEvaluating;
	}

	private void OnDestroy()
	{
		MiniGame4_ChordPlay.OnStartEvaluatingNewChord -= StartEvaluating;
	}
	
	private void InitMic()
	{
		exerSong = LanleTor.Instance.GetExerciseSong();
		
		if(exerSong != null)
		{
			welObject = exerSong.GetWelEvaluator();
		}
	}

	private void StartEvaluating()
	{
		// miniGameInstrumentLogic exists only in Chord_Play games, so this handler depends on the
		// event firing only there.
		miniGameInstrumentLogic.StartEvaluatingNewChord();
	}

	public void CorrectAnswer()
	{
		if (OnEvaluatedGood != null)
			OnEvaluatedGood();
	}
}
