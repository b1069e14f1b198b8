/*
 * Shows a fretted chord on six or more dot objects, one per string, with the chord name above
 * them. A new tablature from MiniGame4_ChordPlay is stored, and after 0.7 s the
 * MiniGameAnimationCaller is asked to change chords; its OnChangeChord event then calls
 * ChangeChord, which redraws the stored tablature through Present. A correct answer outside
 * Practice mode animates the visible dots and hides the name after 0.2 s. Restarting from the
 * pause menu or the end menu draws an empty chord.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniGame_MGP_Trainer : MonoBehaviour
{

    public bool isPresentScreen;

    public UILabel chordName;
    public GameObject chordNameRoot;

    /// <summary>
    /// dotsGO, dotsSprite, dotsLabel and dotAnimations are parallel arrays indexed by string, and
    /// each must be at least as long as dotsGO.
    /// </summary>
    public GameObject[] dotsGO;
    public UISprite[] dotsSprite;
    public UILabel[] dotsLabel;

    public Animation[] dotAnimations;

    public MiniGameAnimationCaller miniGameAnimationCaller;

    MusicWrapper.Tablature currentTablature;

    private void Awake()
    {
        MiniGame4_ChordPlay.OnChangeTablature += ChangeAnimation;
        MiniGame4_ChordPlay.OnCorrectAnswer += CorrectAnimation;

        MiniGameAnimationCaller.OnChangeChord += ChangeChord;

        PauseMenuPage.OnRestart_Pressed += ForceEmptyChord;
        MiniGameEndMenu.OnRestart_Pressed += ForceEmptyChord;
    }

    // Use this for initialization
    void Start()
    {
        chordNameRoot.SetActive(false);
    }

    private void OnDestroy()
    {
        MiniGame4_ChordPlay.OnChangeTablature -= ChangeAnimation;
        MiniGame4_ChordPlay.OnCorrectAnswer -= CorrectAnimation;

        MiniGameAnimationCaller.OnChangeChord -= ChangeChord;

        PauseMenuPage.OnRestart_Pressed -= ForceEmptyChord;
        MiniGameEndMenu.OnRestart_Pressed -= ForceEmptyChord;
    }

    void CorrectAnimation()
    {
        if (MiniGameMain.MiniGameMode != MusicWrapper.MinigameMode.Practice)
        {
            for (int i = 0; i < dotAnimations.Length; i++)
            {
                if (dotsGO[i].activeSelf)
                    dotAnimations[i].Play("MiniGame_MGP_Trainer");
            }

            // Hides the name 0.2 s after the dot animations start.
            StartCoroutine(HideName());
        }

    }

    IEnumerator HideName()
    {
        yield return new WaitForSeconds(0.2f);

        chordNameRoot.SetActive(false);
    }

    void ChangeAnimation(MusicWrapper.Tablature newSheet)
    {
        currentTablature = newSheet;
        StartCoroutine(NewChord());
    }

    /// <summary>
    /// The 0.7 s wait runs before the caller is asked to change chords, so the redraw happens
    /// through OnChangeChord and not here.
    /// </summary>
    IEnumerator NewChord()
    {
        yield return new WaitForSeconds(0.7f);

        miniGameAnimationCaller.ChangeChord_CalledFromAnimation();
    }

    void ChangeChord()
    {
        Present(currentTablature);
    }

    /// <summary>
    /// Builds a tablature with blank text arguments and all six strings at -1, so Present hides
    /// every dot.
    /// </summary>
    void ForceEmptyChord()
    {
        currentTablature = new MusicWrapper.Tablature(" ", " ", 0, new List<int>() { -1, -1, -1, -1, -1, -1 }, false, false);
        Present(currentTablature);
    }

    void Present(MusicWrapper.Tablature newTablature)
    {
        if (isPresentScreen && !gameObject.activeSelf)
            return;

        currentTablature = newTablature;

        // Each dot is stopped, shown and set back to unit scale so no pose from an earlier
        // animation carries into the new chord.
        for (int i = 0; i < dotsGO.Length; i++)
        {
            dotAnimations[i].Stop();
            dotsGO[i].SetActive(true);
            dotsGO[i].transform.localScale = Vector3.one;
        }

        if (chordNameRoot != null)
        {
            if (newTablature.name == " ")
            {
                chordNameRoot.SetActive(false);
            }
            else
            {
                chordName.text = newTablature.displayName;
                chordNameRoot.SetActive(true);
            }
        }

        // A fret of -1 hides the dot, 0 labels it "0", and any other fret is labelled relative to
        // firstFret.
        for (int i = 0; i < dotsGO.Length; i++)
        {
            int fret = newTablature.strings[i];

            if (fret == -1)
            {
                dotsGO[i].SetActive(false);
            }
            else if (fret == 0)
            {
                dotsSprite[i].color = new Color(0.6f, 0.6f, 0.6f, 1f);

                dotsLabel[i].text = "0";

                dotsGO[i].SetActive(true);
            }
            else
            {
                dotsSprite[i].color = new Color(0.6f, 0.6f, 0.6f, 1f);

                // A fret counts from firstFret: with firstFret 5, fret 2 is labelled 5 + 2 - 1 =
                // 6; with firstFret 0 or 1 the fret is shown as is.
                if (currentTablature.firstFret > 1)
                {
                    dotsLabel[i].text = (fret + currentTablature.firstFret - 1).ToString();
                }
                else
                {
                    dotsLabel[i].text = fret.ToString();
                }

                dotsGO[i].SetActive(true);
            }
        }
    }
}
