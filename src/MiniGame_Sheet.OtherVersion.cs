/*
 * Draws a chord on a staff: it picks the clef, places each note's glyph, accidental and ledger
 * lines, and shows the chord name. One instance serves either the quiz games, which supply sheets
 * through change events, or a present screen, which takes sheets from MiniGamePresentMenu;
 * isPresentScreen decides which events stay subscribed. In the games, Present first hides the
 * notes and starts a delay coroutine, which sets showDotsAnyway and calls Present again to draw
 * them. Init must set that delay before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

public class MiniGame_Sheet : MonoBehaviour
{
	#region VARS
	/// <summary>
	/// This decides the event wiring in Start and OnDestroy. It also makes Present draw the notes
	/// at once instead of after the delay.
	/// </summary>
	public bool isPresentScreen = false;
	public UILabel chordName;
	public GameObject chordNameRoot;

	public GameObject[] clef;
	public GameObject[] ledgerLineTop;
	public GameObject[] ledgerLineDown;
	public UILabel[] notes;
    public UILabel[] extraNotes;

    public Animation[] noteAnimations;
	public Animation diagramAnimation;
	private VXeNaPB.SheetNotes currentSheet;
    private static Dictionary<string, int> noteNameToInt;
    /// <summary>
    /// A one-shot flag set by ShowDotsAfterDelay. Present clears it as soon as it draws the notes,
    /// so the next sheet is hidden again first.
    /// </summary>
    private bool showDotsAnyway;
    private float showDotsAfterSec;

    #region initialization

    private void Awake()
    {
        MiniGame1_ChordQuiz.OnChangeSheet += ChangeAnimation;
		MiniGame1_ChordQuiz.OnCorrectAnswer += CorrectAnimation;
		MiniGame1_ChordQuiz.OnWrongAnswer += WrongAnimation;

		MiniGame4_ChordPlay.OnChangeSheet += ChangeAnimation;
        MiniGame4_ChordPlay.OnCorrectAnswer += CorrectAnimation;

        MiniGameAnimationCaller.OnChangeChord += ChangeChord;
    }

    /// <summary>
    /// Start runs after Awake, so the present screen undoes the game subscriptions made there and
    /// listens to the menu instead.
    /// </summary>
    private void Start()
    {
        if (isPresentScreen)
        {
            MiniGamePresentMenu.OnPresentSheet += Present;

            MiniGame1_ChordQuiz.OnChangeSheet -= ChangeAnimation;
            MiniGame1_ChordQuiz.OnCorrectAnswer -= CorrectAnimation;
            MiniGame1_ChordQuiz.OnWrongAnswer -= WrongAnimation;

            MiniGame4_ChordPlay.OnChangeSheet -= ChangeAnimation;
            MiniGame4_ChordPlay.OnCorrectAnswer -= CorrectAnimation;

            MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
        }

        chordNameRoot.SetActive(false);
    }

    /// <summary>
    /// This mirrors Start, removing whichever set of subscriptions is active for this screen type.
    /// </summary>
    void OnDestroy()
    {
        if (!isPresentScreen)
        {
            MiniGame1_ChordQuiz.OnChangeSheet -= ChangeAnimation;
            MiniGame1_ChordQuiz.OnCorrectAnswer -= CorrectAnimation;
            MiniGame1_ChordQuiz.OnWrongAnswer -= WrongAnimation;

            MiniGame4_ChordPlay.OnChangeSheet -= ChangeAnimation;
            MiniGame4_ChordPlay.OnCorrectAnswer -= CorrectAnimation;

            MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
        }
        else
        {
            MiniGamePresentMenu.OnPresentSheet -= Present;
        }
    }
    #endregion initilization
    #endregion VARS

    #region EVENTS
    /// <summary>
    /// Sets the reveal delay and blanks the staff. clef must hold at least two entries: 0 is the
    /// treble (g) clef and 1 is the bass clef.
    /// </summary>
    public void Init(float showAfter)
    {
        showDotsAfterSec = showAfter;
        for (int i = 0; i < notes.Length; i++)
        {
            notes[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < ledgerLineTop.Length; i++)
        {
            ledgerLineTop[i].SetActive(false);
        }
        for (int i = 0; i < ledgerLineDown.Length; i++)
        {
            ledgerLineDown[i].SetActive(false);
        }

        clef[0].SetActive(false);
        clef[1].SetActive(false);
    }

    private void Present(VXeNaPB.SheetNotes sheet)
    {
        // An inactive present screen ignores menu sheets.
        if (isPresentScreen && !gameObject.activeSelf) return;

        currentSheet = sheet;

        if (chordNameRoot != null)
        {
            // The chord name stays hidden during Chord_Quiz except on the present screen, and a
            // display name of a single space also hides it.
            if (MiniGameMain.MiniGameType != VXeNaPB.MiniGameType.Chord_Quiz || isPresentScreen)
            {
                if (sheet.displayName == " ")
                {
                    chordNameRoot.SetActive(false);
                }
                else
                {
                    chordName.text = sheet.displayName;
                    chordNameRoot.SetActive(true);
                }
            }
            else
            {
                chordNameRoot.SetActive(false);
            }
        }
        
        // clef: g and bassclef: f
        int changeForClef = 0;
        if (currentSheet.clef == "g")
        {
            clef[0].SetActive(true);
            clef[1].SetActive(false);
            changeForClef = 0;
        }
        else
        {
            clef[0].SetActive(false);
            clef[1].SetActive(true);
            changeForClef = -2;
        }

        if (showDotsAnyway || isPresentScreen)
        {
            showDotsAnyway = false;
            VXeNaPB.SheetNote currentNote;
            int notePosition = 0;
            for (int i = 0; i < notes.Length; i++)
            {
                notes[i].gameObject.SetActive(false);
            }
            for (int i = 0; i < ledgerLineTop.Length; i++)
            {
                ledgerLineTop[i].SetActive(false);
            }
            for (int i = 0; i < ledgerLineDown.Length; i++)
            {
                ledgerLineDown[i].SetActive(false);
            }

            // Sheets with more notes than there are note labels are cut off at notes.Length.
            for (int i = 0; i < currentSheet.notes.Length; i++)
            {
                if (i >= notes.Length) break;
                currentNote = currentSheet.notes[i];

                // A name outside a to g leaves notePosition as the previous note set it, or 0 for
                // the first note.
                switch (currentNote.name.ToLower())
                {
                    case "c":
                        notePosition = 0;
                        break;
                    case "d":
                        notePosition = 1;
                        break;
                    case "e":
                        notePosition = 2;
                        break;
                    case "f":
                        notePosition = 3;
                        break;
                    case "g":
                        notePosition = 4;
                        break;
                    case "a":
                        notePosition = 5;
                        break;
                    case "b":
                        notePosition = 6;
                        break;
                }
                // The step is counted in diatonic steps from C4 in treble and from C2 in bass. For
                // example, bass C3 gives 0 + 7 − 2 = 5.
                if (currentSheet.clef == "g")
                {
                    notePosition += (currentNote.octave - 4) * 7;
                }
                else
                {
                    notePosition += (currentNote.octave - 2) * 7;
                }
                notePosition += changeForClef;

                // Each step is 35 units above −135. Treble C4 sits at −135, E4 at −65, and bass C3
                // at 40.
                notes[i].transform.localPosition = new Vector3(-200, -135 + (notePosition * 35), 0);
                extraNotes[i].text = currentNote.extra;

                // fix for extra positions
                if (currentNote.extra.Contains("#"))
                {
                    extraNotes[i].transform.localPosition = new Vector3(-85, -10, 0);
                    extraNotes[i].fontSize = 260;
                }
                else if (currentNote.extra.Contains("b"))
                {
                    extraNotes[i].transform.localPosition = new Vector3(-85, 5, 0);
                    extraNotes[i].fontSize = 290;
                }

                // fix notes for real music look
                switch (currentNote.length)
                {
                    case 0:
                    case 1:
                        notes[i].text = "w";
                        break;
                    case 2:
                        notes[i].text = "h";
                        break;
                    case 4:
                        notes[i].text = "q";
                        break;
                    case 8:
                        notes[i].text = "e";
                        break;
                    case 16:
                        notes[i].text = "x";
                        break;
                    case 32:
                        notes[i].text = "w";
                        break;
                    case 64:
                        notes[i].text = "w";
                        break;
                    case 128:
                        notes[i].text = "w";
                        break;
                }

                notes[i].gameObject.SetActive(true);

                // ledger lines
                if (notes[i].transform.localPosition.y <= -110)
                {
                    ledgerLineDown[0].SetActive(true);
                }
                if (notes[i].transform.localPosition.y <= -200)
                {
                    ledgerLineDown[1].SetActive(true);
                }
                if (notes[i].transform.localPosition.y <= -270)
                {
                    ledgerLineDown[2].SetActive(true);
                }

                if (notes[i].transform.localPosition.y >= 270)
                {
                    ledgerLineTop[0].SetActive(true);
                }
                if (notes[i].transform.localPosition.y >= 335 )
                {
                    ledgerLineTop[1].SetActive(true);
                }
                if (notes[i].transform.localPosition.y >= 405)
                {
                    ledgerLineTop[2].SetActive(true);
                }
            }
        }
        else
        {
            // Stopping all coroutines cancels a pending reveal from an earlier sheet. It also
            // stops any AnimationChecker still waiting on this component.
            StopAllCoroutines();
            for (int i = 0; i < notes.Length; i++)
            {
                notes[i].gameObject.SetActive(false);
            }
            StartCoroutine(ShowDotsAfterDelay());
        }
    }
    #endregion EVENTS

    #region Animations
    /// <summary>
    /// Outside Practice mode, only the notes currently shown explode. noteAnimations[i] is paired
    /// with notes[i].
    /// </summary>
    void CorrectAnimation()
	{
        if (MiniGameMain.MiniGameMode != VXeNaPB.MiniGame_GameMode.Practice)
        {
            for (int i = 0; i < noteAnimations.Length; i++)
            {
                if (notes[i].gameObject.activeSelf)
                {
                    noteAnimations[i].Play("Explode");
                }
            }
        }
    }

	void WrongAnimation()
	{
        StartCoroutine(AnimationChecker("Shake"));

	}

	/// <summary>
	/// The sheet is stored for ChangeChord, which draws it when the chord-change event fires.
	/// </summary>
	void ChangeAnimation(VXeNaPB.SheetNotes sheet)
    {
        currentSheet = sheet;
        StartCoroutine(AnimationChecker("Change"));
    }

    private IEnumerator AnimationChecker(string animationName)
    {
        if (diagramAnimation.isPlaying)
        {
            diagramAnimation.Stop();
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        diagramAnimation.Play(animationName);
    }

    void ChangeChord()
    {
        Present(currentSheet);
    }

    /// <summary>
    /// Sets the flag before calling Present again, so that second call draws the notes instead of
    /// restarting the delay.
    /// </summary>
    private IEnumerator ShowDotsAfterDelay()
    {
        yield return new WaitForSeconds(showDotsAfterSec);
        showDotsAnyway = true;
        Present(currentSheet);
    }
    #endregion
}
