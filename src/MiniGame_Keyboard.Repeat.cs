/*
 * Draws a chord diagram on a piano keyboard built from NGUI sprites, pressing and tinting the keys
 * of a MusicWrapper.Sheet. Awake subscribes to the chord-quiz, chord-play and animation-caller
 * events. Start swaps those for MiniGamePresentMenu.OnPresentSheet when isPresentScreen is set,
 * and OnDestroy removes whichever set is left. A sheet change stores the sheet and plays the
 * "Change" clip, while Present redraws only when MiniGameAnimationCaller.OnChangeChord calls
 * ChangeChord. Present picks one of three starting notes from the first note, raises
 * OnActivate_Right or OnActivate_Left, then walks up to the last note and colours each matching
 * key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniGame_Keyboard : MonoBehaviour
{

    /// <summary>
    /// Selects the event source, set in Start, and makes Present ignore sheets while this object is
    /// inactive.
    /// </summary>
    public bool isPresentScreen;

    public UILabel chordName;
    public GameObject chordNameRoot;
    /// <summary>
    /// Indexed by white-key position counted up from the starting note; each highlight array uses
    /// the same index as its key array.
    /// </summary>
    public UISprite[] whiteKeys;
    public UISprite[] whiteKeysHighlight;
    /// <summary>
    /// One slot per black-key position including the E–F and B–C gaps, so the gap slots must be
    /// hidden for the chosen starting note.
    /// </summary>
    public UISprite[] blackKeys;
    public UISprite[] blackKeysHighlight;
    /// <summary>
    /// Entries 0, 1 and 2 match starting notes 60, 52 and 41 in Present.
    /// </summary>
    public GameObject[] middleText;
    public Animation diagramAnimation;

    public delegate void ActivationEvent();
    /// <summary>
    /// Static, so listeners need no reference to the keyboard; Present raises exactly one of them
    /// per drawn sheet.
    /// </summary>
    public static event ActivationEvent OnActivate_Left;
    public static event ActivationEvent OnActivate_Right;

    MusicWrapper.Sheet currentSheet;

    /// <summary>
    /// Awake always subscribes to the gameplay events; Start, which runs later, takes them off
    /// again on the presentation screen.
    /// </summary>
    private void Awake()
    {
        MiniGame1_ChordQuiz.OnChangeSheet += ChangeAnimation;
        MiniGame1_ChordQuiz.OnCorrectAnswer += CorrectAnimation;
        MiniGame1_ChordQuiz.OnWrongAnswer += WrongAnimation;

        MiniGame4_ChordPlay.OnChangeSheet += ChangeAnimation;
        MiniGame4_ChordPlay.OnCorrectAnswer += CorrectAnimation;

        MiniGameAnimationCaller.OnChangeChord += ChangeChord;
    }

    // Use this for initialization
    void Start()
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
    /// Mirrors Start: only the subscriptions still held for this mode are removed.
    /// </summary>
    private void OnDestroy()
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

    /// <summary>
    /// Restores every key to its up state and hides the gap slots 2, 6 and 9, which match a
    /// keyboard starting on 60.
    /// </summary>
    public void Init()
    {
        foreach (GameObject go in middleText)
            go.SetActive(false);

        foreach (UISprite sprite in whiteKeys)
        {
            sprite.spriteName = "pianoKeyWhiteUp";
            sprite.height = 650;
        }

        foreach (UISprite sprite in whiteKeysHighlight)
        {
            sprite.color = Color.white;
            sprite.spriteName = "pianoKeyWhiteDownGradient";
            sprite.height = 630;
            sprite.transform.gameObject.SetActive(false);
        }

        foreach (UISprite sprite in blackKeys)
        {
            sprite.spriteName = "pianoKeyBlackUp";
            sprite.gameObject.SetActive(true);
        }

        foreach (UISprite sprite in blackKeysHighlight)
        {
            sprite.color = Color.white;
            sprite.spriteName = "pianoKeyBlackUpGradient";
            sprite.height = 397;
            sprite.transform.gameObject.SetActive(false);
        }

        blackKeys[2].gameObject.SetActive(false);
        blackKeys[6].gameObject.SetActive(false);
        blackKeys[9].gameObject.SetActive(false);
    }

    /// <summary>
    /// Scans from the starting note to the last note's MIDI number and highlights each key that
    /// equals the next sheet note, so notes must be in ascending order.
    /// </summary>
    void Present(MusicWrapper.Sheet sheet)
    {
        if (isPresentScreen && !gameObject.activeSelf)
            return;

        currentSheet = sheet;

        if (chordNameRoot != null)
        {
            // The chord name stays hidden during the chord quiz unless this is the presentation
            // screen; a sheet named " " also hides it.
            if (MiniGameMain.MiniGameType != MusicWrapper.MinigameType.Chord_Quiz || isPresentScreen)
            {
                if (sheet.name == " ")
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

        // Only state that Present changes is reset here; highlight sprite names and heights keep
        // the values Init gave them.
        foreach (UISprite sprite in whiteKeys)
        {
            sprite.spriteName = "pianoKeyWhiteUp";
            sprite.height = 650;
        }
        foreach (UISprite sprite in whiteKeysHighlight)
        {
            sprite.color = Color.white;
            sprite.gameObject.SetActive(false);
        }
        foreach (UISprite sprite in blackKeys)
        {
            sprite.spriteName = "pianoKeyBlackUp";
            sprite.gameObject.SetActive(true);
        }
        foreach (UISprite sprite in blackKeysHighlight)
        {
            sprite.gameObject.SetActive(false);
        }

        foreach (GameObject go in middleText)
            go.SetActive(false);

        // The first note picks the layout: for example, MIDI 55 is below 60 but at least 52, so
        // the keyboard starts on 52, shows middleText[1] and hides gap slots 0, 4 and 7.
        int startMidi;
        int lastMidiFirstNote = MusicWrapper.NoteToMidi(sheet.notes[0].name, sheet.notes[0].octave, sheet.notes[0].extra);
        if (lastMidiFirstNote >= 60)
        {
            startMidi = 60;
            middleText[0].SetActive(true);
            blackKeys[2].gameObject.SetActive(false);
            blackKeys[6].gameObject.SetActive(false);
            blackKeys[9].gameObject.SetActive(false);
        }
        else if (lastMidiFirstNote >= 52)
        {
            startMidi = 52;
            middleText[1].SetActive(true);
            blackKeys[0].gameObject.SetActive(false);
            blackKeys[4].gameObject.SetActive(false);
            blackKeys[7].gameObject.SetActive(false);
        }
        else if (lastMidiFirstNote >= 41)
        {
            startMidi = 41;
            middleText[2].SetActive(true);
            blackKeys[3].gameObject.SetActive(false);
            blackKeys[6].gameObject.SetActive(false);
            blackKeys[10].gameObject.SetActive(false);
        }
        else
        {
            Debug.LogError("Midi notes lower then 41 are not supported");
            return;
        }

        // The right-hand event fires for right-hand sheets, and also for left-hand sheets when the
        // keyboard starts on 60.
        if ((startMidi == 60 && currentSheet.hand == MusicWrapper.Hand.Left) || currentSheet.hand == MusicWrapper.Hand.Right)
        {
            if (OnActivate_Right != null)
                OnActivate_Right();
        }
        else
        {
            if (OnActivate_Left != null)
                OnActivate_Left();
        }

        bool curNoteIsBlack;
        bool lastNoteIsBlack = false;

        // Both counters start at -1 so the first key counted becomes index 0; the starting notes
        // 60, 52 and 41 are all white keys.
        int blackCounter = -1;
        int whiteCounter = -1;
        int sheetCounter = 0;

        int lastMidiSecondNote = MusicWrapper.NoteToMidi(sheet.notes[sheet.notes.Length - 1].name, sheet.notes[sheet.notes.Length - 1].octave, sheet.notes[sheet.notes.Length - 1].extra);
        for (int i = startMidi; i <= lastMidiSecondNote; i++)
        {
            curNoteIsBlack = PianoKeysMenuPage.IsBlackKey(i % 12);

            // Two white keys in a row mean a gap, so one black slot is skipped: from 60, E(64)
            // then F(65) moves blackCounter to 2, which is the slot Present hides.
            if (lastNoteIsBlack && !curNoteIsBlack)
            {
                blackCounter++;
            }

            if (curNoteIsBlack)
                blackCounter++;
            else
                whiteCounter++;

            // sheetCounter advances only on a match, so a note below the previous one, or a
            // repeated note, is never reached.
            if (i == MusicWrapper.NoteToMidi(sheet.notes[sheetCounter].name, sheet.notes[sheetCounter].octave, sheet.notes[sheetCounter].extra))
            {
                if (sheet.fingers == null || sheet.fingers.Length == 0)
                {
                    ColorKey(curNoteIsBlack, (curNoteIsBlack) ? blackCounter : whiteCounter, Color.grey);
                }
                else
                {
                    // With fewer than five finger entries, each 1-based finger number becomes a
                    // 0-based colour index; otherwise colour index 4 is used for every note.
                    ColorKey(curNoteIsBlack, (curNoteIsBlack) ? blackCounter : whiteCounter, (sheet.fingers.Length < 5) ? HandFingerColor.GetFingerColor((sbyte)(sheet.fingers[sheetCounter] - 1)) : HandFingerColor.GetFingerColor(4));
                }
                sheetCounter++;
            }

            // After this, lastNoteIsBlack is true exactly when the key just handled is white,
            // which the gap check above relies on.
            lastNoteIsBlack = !curNoteIsBlack;
        }
    }

    /// <summary>
    /// albsoluteCounter is the position within blackKeys or whiteKeys, as produced by the counters
    /// in Present.
    /// </summary>
    void ColorKey(bool isBlack, int albsoluteCounter, Color color)
    {
        if (isBlack)
        {
            blackKeys[albsoluteCounter].spriteName = "pianoKeyBlackDown";
            blackKeysHighlight[albsoluteCounter].gameObject.SetActive(true);
            blackKeysHighlight[albsoluteCounter].color = color;
        }
        else
        {
            whiteKeys[albsoluteCounter].spriteName = "pianoKeyWhiteDown";
            whiteKeys[albsoluteCounter].height = 630;
            whiteKeysHighlight[albsoluteCounter].gameObject.SetActive(true);
            whiteKeysHighlight[albsoluteCounter].color = color;
        }
    }

    void CorrectAnimation()
    {
    }

    /// <summary>
    /// Plays the "Shake" clip on the diagram and leaves the key colours unchanged.
    /// </summary>
    void WrongAnimation()
    {
        StartCoroutine(AnimationChecker("Shake"));
    }

    /// <summary>
    /// Only stores the sheet; the keys are redrawn later, when OnChangeChord reaches ChangeChord.
    /// </summary>
    void ChangeAnimation(MusicWrapper.Sheet newSheet)
    {
        currentSheet = newSheet;
        StartCoroutine(AnimationChecker("Change"));
    }

    /// <summary>
    /// Stopping, then waiting two end-of-frames, lets a running clip end before the new one starts
    /// from its beginning.
    /// </summary>
    IEnumerator AnimationChecker(string animationToPlay)
    {
        if (diagramAnimation.isPlaying)
            diagramAnimation.Stop();

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        diagramAnimation.Play(animationToPlay);
    }

    /// <summary>
    /// Redraws whatever sheet was last stored by ChangeAnimation or Present.
    /// </summary>
    void ChangeChord()
    {
        Present(currentSheet);
    }
}
