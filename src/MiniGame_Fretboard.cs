/*
 * Draws a chord diagram on a fretboard of up to six string slots: it places finger dots by fret,
 * marks muted and open strings, stretches one dot into a barre and colors dots by finger. Quiz and
 * play minigames drive it through static events, while an instance with isPresentScreen set
 * listens only to the present menu. Awake subscribes every instance to the minigame events, Start
 * swaps them for the present-menu event when isPresentScreen is true, and OnDestroy removes
 * whichever set is live. Present is the central path: it stores the shape, runs CalculateBarre,
 * then either shows dots at once or hides them and calls itself again after the delay given to
 * Init.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MiniGame_Fretboard : MonoBehaviour
{
	[NonSerialized]
	public bool isPresentScreen;

	public UILabel chordName;
	public GameObject chordNameRoot;
	public UILabel[] topLabels;
	public UISprite[] strings;
	public UISprite[] stringsExtra;
	public GameObject[] dotsGO;
	public UISprite[] dotsSprite;
	public GameObject fret;
	public UILabel fretNumber;
	public GameObject topBarFull;
	public Animation[] dotAnimations;
	public Animation diagramAnimation;

	private int defaultStringLength;
	private bool showDotsAnyway;
	private float showDotsAfterSec;

	/// <summary>
	/// Barre state: -1 means none. CalculateBarre writes it, and Present and MakeDotsColorful read
	/// it.
	/// </summary>
	private int barreOnFret = -1;
	private int barreEndingOnStringNumber = -1;
	private int barreStartingOnStringNumber = -1;
	private bool isItBarreChord;
	/// <summary>
	/// Holds six entries, so Awake's loop needs dotsGO to have no more than six dots.
	/// </summary>
	private float[] defaultPosition = new float[6];
	private MiniGame.ChordShape currentTablature;

	/// <summary>
	/// Whole fret patterns that are compared element by element with the current shape; a match
	/// makes CalculateBarre report no barre.
	/// </summary>
	private List<int[]> listOfExceptions = new List<int[]>();

	private void Awake()
	{
		//remember which dots are in original position
		for (int i = 0; i < dotsGO.Length; i++)
		{
			// Present restores this y on every call, because barre stretching moves the start dot
			// down.
			defaultPosition[i] = dotsGO[i].transform.localPosition.y;
		}

		//init exceptions for root dot
		if (ProfileManager.CurrentInstrument == Instrument.Guitar)
		{
			listOfExceptions.Add(new int[] { 2, 3, 2, 0, -1, -1 });
			listOfExceptions.Add(new int[] { 2, 3, 2, -1, -1, -1 });
			listOfExceptions.Add(new int[] { 1, 2, 1, 0, -1, -1 });
			listOfExceptions.Add(new int[] { 1, 2, 1, -1, -1, -1 });
			listOfExceptions.Add(new int[] { 1, 1, 2, 0, -1, -1 });
			listOfExceptions.Add(new int[] { 2, 2, 2, 0, -1, -1 });
			listOfExceptions.Add(new int[] { -1, -1, -1, 2, 2, 0 });
			listOfExceptions.Add(new int[] { -1, -1, 2, 2, 0, -1 });
			listOfExceptions.Add(new int[] { -1, -1, -1, 3, 3, 1 });
			listOfExceptions.Add(new int[] { -1, -1, -1, 4, 4, 2 });
			listOfExceptions.Add(new int[] { -1, -1, 3, 3, 1, -1 });
			listOfExceptions.Add(new int[] { -1, -1, 4, 4, 2, -1 });
		}
		else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
		{
			listOfExceptions.Add(new int[] { 2, 3, 2, 0, -1, -1 });
			listOfExceptions.Add(new int[] { 4, 4, 4, 0, -1, -1 });
			listOfExceptions.Add(new int[] { 3, 3, 3, 0, -1, -1 });
			listOfExceptions.Add(new int[] { 2, 2, 2, 0, -1, -1 });
		}

		// Every instance subscribes here; for a present screen, Start removes these again, so
		// isPresentScreen must be set before Start runs.
		MiniGame1_ChordQuiz.OnChangeTablature += ChangeAnimation;
		MiniGame1_ChordQuiz.OnCorrectAnswer += CorrectAnimation;
		MiniGame1_ChordQuiz.OnWrongAnswer += WrongAnimation;

		MiniGame4_ChordPlay.OnChangeTablature += ChangeAnimation;
		MiniGame4_ChordPlay.OnCorrectAnswer += CorrectAnimation;

		MiniGameAnimationCaller.OnChangeChord += ChangeChord;

		if (PrivarenSettings.MirroredMode)
		{
			// Only element 0's parent is rotated, so the other elements turn with it only if they
			// share that parent.
			Vector3 eulers = new Vector3(0f, 180f, 180f);
			topLabels[0].transform.parent.localEulerAngles = eulers;
			strings[0].transform.parent.localEulerAngles = eulers;
			stringsExtra[0].transform.parent.localEulerAngles = eulers;
			dotsGO[0].transform.parent.localEulerAngles = eulers;
		}
		if (PrivarenSettings.leftHandMode == true)
		{
			Vector3 eulers = new Vector3(0f, 180f, 0f);
			diagramAnimation.transform.parent.localEulerAngles = eulers;
			chordNameRoot.transform.localEulerAngles = eulers;
			fret.transform.localEulerAngles = eulers;
		}
	}

	void Start()
	{
		if (isPresentScreen)
		{
			MiniGamePresentMenu.OnPresentTablature += Present;

			MiniGame1_ChordQuiz.OnChangeTablature -= ChangeAnimation;
			MiniGame1_ChordQuiz.OnCorrectAnswer -= CorrectAnimation;
			MiniGame1_ChordQuiz.OnWrongAnswer -= WrongAnimation;

			MiniGame4_ChordPlay.OnChangeTablature -= ChangeAnimation;
			MiniGame4_ChordPlay.OnCorrectAnswer -= CorrectAnimation;

			MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
		}
		// The chord name stays hidden until Present decides to show it.
		chordNameRoot.SetActive(false);
	}

	void OnDestroy()
	{
		// Mirrors Start: removes the set of subscriptions that this instance kept.
		if (!isPresentScreen)
		{
			MiniGame1_ChordQuiz.OnChangeTablature -= ChangeAnimation;
			MiniGame1_ChordQuiz.OnCorrectAnswer -= CorrectAnimation;
			MiniGame1_ChordQuiz.OnWrongAnswer -= WrongAnimation;

			MiniGame4_ChordPlay.OnChangeTablature -= ChangeAnimation;
			MiniGame4_ChordPlay.OnCorrectAnswer -= CorrectAnimation;

			MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
		}
		else
		{
			MiniGamePresentMenu.OnPresentTablature -= Present;
		}
	}

	public void Init(float showDotsAfterSeconds)
	{
		showDotsAfterSec = showDotsAfterSeconds;
		// Full width of an extra string sprite; Highlight scales it by a percentage.
		defaultStringLength = 1190;

		// The extra strings are used for highlighting only in Chord_Play and stay hidden in the
		// other game types.
		if (MiniGameMain.gameType != MiniGame.Content.Chord_Play)
		{
			for (int i = 0; i < stringsExtra.Length; i++)
			{
				stringsExtra[i].gameObject.SetActive(false);
			}
		}
	}

	void CorrectAnimation()
	{
		// dotAnimations is indexed in step with dotsGO, and only active dots explode.
		if (MiniGameMain.gameMode != MiniGame.GameMode.Practice)
		{
			for (int i = 0; i < dotAnimations.Length; i++)
			{
				if (dotsGO[i].activeSelf)
				{
					dotAnimations[i].Play("Explode");
				}
			}
		}
	}

	void WrongAnimation()
	{
		StartCoroutine(AnimationChecker("Shake"));
	}

	void ChangeAnimation(MiniGame.ChordShape tablature)
	{
		currentTablature = tablature;
		StartCoroutine(AnimationChecker("Change"));
	}

	/// <summary>
	/// Workaround because of multiple animation invocations per frame from MiniGameAnimationCaller
	/// </summary>
	/// <returns>waits until the animation ends</returns>
	/// <param name="name">animation name</param>
	IEnumerator AnimationChecker(string name)
	{
		if (diagramAnimation.isPlaying)
		{
			diagramAnimation.Stop();
		}
		// The running clip is stopped first, and the new clip starts two frame ends later.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		diagramAnimation.Play(name);
	}

	void ChangeChord()
	{
		// Redraws the shape last stored by ChangeAnimation or Present.
		Present(currentTablature);
	}

	IEnumerator ShowDotsAfterDelay()
	{
		yield return new WaitForSeconds(showDotsAfterSec);
		// Makes the next Present take the reveal branch; that branch clears the flag, so each
		// delay reveals only once.
		showDotsAnyway = true;
		Present(currentTablature);
	}

	void Present(MiniGame.ChordShape tablatureChordsTable)
	{
		if (isPresentScreen && gameObject.activeSelf == false) return;

		currentTablature = tablatureChordsTable;
		// Must follow the assignment above, because CalculateBarre reads currentTablature.
		CalculateBarre();
		for (int i = 0; i < dotsGO.Length; i++)
		{
			// Resets every dot to its original y and a height of 100, which undoes the previous
			// barre stretch.
			dotsGO[i].SetActive(true);
			dotsGO[i].transform.localPosition = new Vector3(dotsGO[i].transform.localPosition.x, defaultPosition[i], dotsGO[i].transform.localPosition.z);
			dotsSprite[i].height = 100;
		}

		if (chordNameRoot != null)
		{
			// Chord_Quiz hides the name unless this is the present screen, and a name of a single
			// space hides it as well.
			if (MiniGameMain.gameType != MiniGame.Content.Chord_Quiz || isPresentScreen)
			{
				if (tablatureChordsTable.name == " ")
				{
					chordNameRoot.SetActive(false);
				}
				else
				{
					chordName.text = tablatureChordsTable.displayName;
					chordNameRoot.SetActive(true);
				}
			}
			else chordNameRoot.SetActive(false);
		}

		if (showDotsAnyway || isPresentScreen)
		{
			showDotsAnyway = false;

			for (int i = 0; i < dotsGO.Length; i++)
			{
				int currentString = tablatureChordsTable.strings[i];

				// A shape named X (in any case) shows an X on every string with a white string and
				// no dot.
				if (tablatureChordsTable.name.Equals("X", StringComparison.OrdinalIgnoreCase))
				{
					topLabels[i].text = "X";
					strings[i].color = MiniGame.whiteString;
					dotsGO[i].SetActive(false);
				}
				else if (currentString == -1)
				{
					// A muted string gets an X and a red string, but in one-string shapes it gets
					// a blank label and a different string color.
					if (!tablatureChordsTable.isOneString)
					{
						topLabels[i].text = "X";
						strings[i].color = MiniGame.redString;
					}
					else
					{
						topLabels[i].text = " ";
						strings[i].color = MiniGame.whiteStringNoteTrainer;
					}
					dotsGO[i].SetActive(false);
				}
				else if (currentString == 0)
				{
					topLabels[i].text = "O";
					strings[i].color = MiniGame.whiteString;
					dotsGO[i].SetActive(false);
				}
				else
				{
					topLabels[i].text = " ";
					strings[i].color = MiniGame.whiteString;

					if (dotsGO[i].activeSelf && dotAnimations.Length > i)
					{
						dotAnimations[i].Stop();
					}

					dotsGO[i].SetActive(true);
					dotsGO[i].transform.localScale = Vector3.one;
					dotsGO[i].GetComponent<UISprite>().color = Color.white;
					Vector3 pos = dotsGO[i].transform.localPosition;
					// The x position comes from the fret and the y from the slot; for example,
					// fret 3 moves the dot to x 160. Frets above 4 keep the previous x.
					switch (currentString)
					{
						case 1:
							dotsGO[i].transform.localPosition = new Vector3(-420, pos.y, pos.z);
							break;
						case 2:
							dotsGO[i].transform.localPosition = new Vector3(-145, pos.y, pos.z);
							break;
						case 3:
							dotsGO[i].transform.localPosition = new Vector3(160, pos.y, pos.z);
							break;
						case 4:
							dotsGO[i].transform.localPosition = new Vector3(445, pos.y, pos.z);
							break;
						default:
							break;
					}
				}
			}

			//we want dots to be colorful
			if (!MiniGameMain.disableColorsForFingers)
			{
				MakeDotsColorful();
			}
		}
		else
		{
			// Cancels any pending reveal and any running animation coroutines, then hides
			// everything and schedules a fresh reveal after showDotsAfterSec.
			StopAllCoroutines();
			for (int i = 0; i < dotsGO.Length; i++)
			{
				dotsGO[i].SetActive(false);
				topLabels[i].text = string.Empty;
				strings[i].color = MiniGame.whiteString;
			}
			StartCoroutine(ShowDotsAfterDelay());
		}

		if (isItBarreChord)
		{
			// The start dot is stretched to cover the end dot: its height becomes their distance
			// plus one dot height of 100, and it is then shifted down by half the extra. For
			// example, dots 300 apart give a height of 400 and a shift of 150.
			dotsSprite[barreStartingOnStringNumber].height = (int)Vector3.Distance(dotsSprite[barreStartingOnStringNumber].transform.localPosition, dotsSprite[barreEndingOnStringNumber].transform.localPosition) + 100;
			dotsSprite[barreStartingOnStringNumber].transform.localPosition += (Vector3.down * (dotsSprite[barreStartingOnStringNumber].height * 0.5f - 50f));
		}

		// Above fret 1, the fret number replaces the full top bar.
		if (tablatureChordsTable.firstFret > 1)
		{
			topBarFull.SetActive(false);
			fret.SetActive(true);
			fretNumber.text = tablatureChordsTable.firstFret.ToString();
		}
		else
		{
			topBarFull.SetActive(true);
			fret.SetActive(false);
		}
	}

	void CalculateBarre()
	{
		isItBarreChord = false;
		barreOnFret = -1;
		barreEndingOnStringNumber = -1;
		barreStartingOnStringNumber = -1;

		bool exceptionFound = listOfExceptions.Any(pattern => pattern.SequenceEqual(currentTablature.strings));

		if (exceptionFound)
		{
			return;
		}

		// Counts fretted strings per fret, 1 to 4, and stops at the first muted string after a
		// fretted one. For example, {1,1,2,3,3,1} gives {3,1,2,0}.
		int[] searchArray = new int[4];
		bool atFirstFret = false;
		for (int i = 0; i < currentTablature.strings.Length; i++)
		{
			if (currentTablature.strings[i] > 0)
			{
				atFirstFret = true;
				searchArray[currentTablature.strings[i] - 1]++;
			}
			if (atFirstFret && currentTablature.strings[i] == -1)
			{
				break;
			}
		}

		// The barre fret is the lowest fret with at least two strings, and skipFretDepth ends as
		// the highest empty fret below it. For example, {3,1,2,0} gives barre fret 1 and depth 0,
		// and {0,1,2,0} gives fret 3 and depth 1.
		int skipFretDepth = 0;
		for (int i = 0; i < searchArray.Length; i++)
		{
			if (searchArray[i] == 0)
			{
				skipFretDepth = i + 1;
			}
			if (barreOnFret < searchArray[i] && searchArray[i] >= 2)
			{
				barreOnFret = i + 1;
				break;
			}
		}

		if (barreOnFret == -1)
		{
			return;
		}

		// When the barre fret lies exactly two frets above the highest empty fret below it, the
		// shape is not flagged as a barre, and no more than four strings are fretted, no barre is
		// drawn.
		if (barreOnFret == 2 + skipFretDepth && currentTablature.barre == false)
		{
			int stringIterator = 0;
			for (int i = 0; i < currentTablature.strings.Length; i++)
			{
				if (currentTablature.strings[i] > 0)
				{
					stringIterator++;
				}
			}
			if (stringIterator <= 4)
			{
				return;
			}
		}

		//search for barre beginning (should be on higher string)
		for (int i = 0; i < currentTablature.strings.Length; i++)
		{
			// The start is the first string at the barre fret, skipping muted strings; an open or
			// lower-fretted string before it cancels the barre.
			if (currentTablature.strings[i] == barreOnFret)
			{
				barreStartingOnStringNumber = i;
				break;
			}
			else if (currentTablature.strings[i] == -1)
			{
				continue;
			}
			else if (currentTablature.strings[i] == 0 || currentTablature.strings[i] < barreOnFret)
			{
				barreOnFret = -1;
				return;
			}
		}

		//search for barre ending (should be on lower string)
		for (int i = barreStartingOnStringNumber; i < currentTablature.strings.Length; i++)
		{
			// The barre extends from the start until it meets an open string, a muted string or a
			// lower fret, and it ends at the last string at the barre fret. The start itself
			// matches, so a found start always sets isItBarreChord.
			if (currentTablature.strings[i] == 0)
			{
				break;
			}
			if (currentTablature.strings[i] == barreOnFret)
			{
				barreEndingOnStringNumber = i;
				isItBarreChord = true;
			}
			else if (currentTablature.strings[i] < barreOnFret)
			{
				break;
			}
		}
	}

	void MakeDotsColorful()
	{
		// Packs, for each fret 1 to 4, the 1-based slot numbers of its dots as decimal digits:
		// first in the ones, second in the tens, third in the hundreds and fourth in the
		// thousands. For example, slots 2 and 5 on one fret give 2 + 50 = 52.
		int[] dotColors = new int[4];
		bool firstBarreSet = false;
		for (int i = 0; i < dotsGO.Length; i++)
		{
			int dotWhichFret = currentTablature.strings[i];

			//skip open strings
			if (dotWhichFret < 1)
			{
				continue;
			}

			//fix barre chord coloring
			if (dotWhichFret == barreOnFret && //if this chord has barre
				i > barreStartingOnStringNumber && barreOnFret != -1 && // and it is equal to second barre dot
				i <= barreEndingOnStringNumber && firstBarreSet) //and the barre is now being "eaten"
				continue; //then skip it to avoid coloring conflicts

			//mark fret/s as used
			//cases for more than 9 strings barre chords
			// 9; 100
			if (dotColors[dotWhichFret - 1] > 99)
			{
				dotColors[dotWhichFret - 1] += ((i + 1) * 1000);
			}
			// 11; 12
			else if (dotColors[dotWhichFret - 1] > 9)
			{
				dotColors[dotWhichFret - 1] += ((i + 1) * 100);
			}
			// 1; 20
			else if (dotColors[dotWhichFret - 1] > 0)
			{
				dotColors[dotWhichFret - 1] += ((i + 1) * 10);
			}
			// 0: used for first finger
			else if (dotColors[dotWhichFret - 1] == 0)
			{
				dotColors[dotWhichFret - 1] += i + 1;
			}
			firstBarreSet = true;
		}

		//decrease a number of dots to be colored for a barre
		sbyte frets = 0;
		// Counts fingers: the barre counts once, and other fretted strings count only up to the
		// barre end, or all of them when barreOnFret is -1.
		int stringsGoingToBarre = 0;
		bool barreCounted = false;
		for (int i = 0; i < currentTablature.strings.Length; i++)
		{
			if (currentTablature.strings[i] > 0)
			{
				if (currentTablature.strings[i] == barreOnFret && !barreCounted)
				{
					stringsGoingToBarre++;
					barreCounted = true;
				}
				else if (currentTablature.strings[i] != barreOnFret)
				{
					if (i <= barreEndingOnStringNumber || barreOnFret == -1)
						stringsGoingToBarre++;
				}
			}
		}

		bool firstDotSet = false;

		//color the dots
		int z;
		// Walks the frets from lowest to highest. An empty fret after the first used one skips a
		// finger number while fewer than four fingers are counted. The packed digits are read from
		// highest to lowest: for example, 52 colors slot index 4 with the current finger and slot
		// index 1 with the next.
		for (int i = 0; i < 4; i++)
		{
			//allow to bypass unused strings
			if (dotColors[i] == 0)
			{
				if (firstDotSet && stringsGoingToBarre < 4)
				{
					frets++;
					//add a number of dots for barre to gameobject list
					stringsGoingToBarre++;
				}
			}
			else firstDotSet = true;

			//fourth barre
			if (dotColors[i] > 999)
			{
				z = (int)(dotColors[i] * 0.001f) - 1;
				dotsSprite[z].color = KeyboardFingerColor.FingeredPluckedStringNoteColor((sbyte)(frets + 1));
				frets++;
				dotColors[i] -= (1000 * (z + 1));
			}
			//third barre
			if (dotColors[i] > 99)
			{
				z = (int)(dotColors[i] * 0.01f) - 1;
				dotsSprite[z].color = KeyboardFingerColor.FingeredPluckedStringNoteColor((sbyte)(frets + 1));
				frets++;
				dotColors[i] -= (100 * (z + 1));
			}
			//second barre
			if (dotColors[i] > 9)
			{
				z = (int)(dotColors[i] * 0.1f) - 1;
				dotsSprite[z].color = KeyboardFingerColor.FingeredPluckedStringNoteColor((sbyte)(frets + 1));
				frets++;
				dotColors[i] -= (10 * (z + 1));
			}
			//first barre
			if (dotColors[i] > 0)
			{
				z = dotColors[i] - 1;
				// Only this case checks its range; a finger number beyond 4 or an index outside 0
				// to 5 falls back to white.
				if (z > -1 && frets > -1 && z < 6 && frets < 4)
					dotsSprite[z].color = KeyboardFingerColor.FingeredPluckedStringNoteColor((sbyte)(frets + 1));
				else
					dotsSprite[z].color = Color.white;

				frets++;
			}
		}
	}

	/// <summary>
	/// Highlight presenting correct response between user and music
	/// </summary>
	/// <param name="stringNumber">String number</param>
	/// <param name="similarityValue">Similarity value</param>
	public void Highlight(int stringNumber, float similarityValue)
	{
		//somewhere it might have bugged
		if (stringNumber > dotsGO.Length - 1)
		{
			return;
		}

		//no valid input
		if (similarityValue < 1f)
		{
			stringsExtra[stringNumber].color = new Color(0, 0, 0, 0);
		}
		//valid input or no input on open string
		else
		{
			stringsExtra[stringNumber].color = MiniGame.greenString;
		}

		// The width scales linearly with similarity as a percentage. The outer strings use 1190
		// and the inner strings 1200, so 50 on an inner string gives a width of 600.
		if (stringNumber == 0 || stringNumber == dotsGO.Length - 1)
			stringsExtra[stringNumber].width = (int)((defaultStringLength * similarityValue) / 100f);
		else
			stringsExtra[stringNumber].width = (int)(((defaultStringLength + 10) * similarityValue) / 100f);
	}
}
