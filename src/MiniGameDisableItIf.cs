/*
 * In Start, deactivates its own object based on MiniGameMain.syllabus and
 * MiniGameMain.sheetMiniGame, which are read only once, so both must be set before this object
 * starts. Only Guitar and Piano are checked; any other instrument leaves the object active.
 */
using UnityEngine;

public class MiniGameDisableItIf : MonoBehaviour
{
    public bool disableForPiano = false;
    public bool disableForKeyboard = false;
    public bool disableForGuitar = false;
    public bool disabelForFret = false;
    public bool disableForSheet = false;

    void Start()
    {
        if (MiniGameMain.syllabus == Instrument.Guitar)
        {
            // The first matching rule wins. The fret flag applies only to non-sheet games, the
            // sheet flag only to sheet games, and the guitar flag to either. Example: a guitar
            // sheet game with only disabelForFret set stays active.
            if (disabelForFret && !MiniGameMain.sheetMiniGame)
                this.gameObject.SetActive(false);
            else if (disableForSheet && MiniGameMain.sheetMiniGame)
                this.gameObject.SetActive(false);
            else if (disableForGuitar)
                this.gameObject.SetActive(false);
        }
        else if (MiniGameMain.syllabus == Instrument.Piano)
        {
            // Same order as the guitar branch, with the keyboard flag in place of the fret flag.
            if (disableForKeyboard && !MiniGameMain.sheetMiniGame)
                this.gameObject.SetActive(false);
            else if (disableForSheet && MiniGameMain.sheetMiniGame)
                this.gameObject.SetActive(false);
            else if (disableForPiano)
                this.gameObject.SetActive(false);
        }
    }
}
