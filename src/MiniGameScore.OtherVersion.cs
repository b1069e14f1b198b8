/*
 * Shows the mini game's score or repeat counter with an icon and a total, driven by static events
 * from MiniGameGeneralLogic. SetExtraText stores the maximum and builds the suffix, and Reset
 * shows zero. Add increments the count at once but updates the label only after a short delay
 * while the score animation plays. Icon and label styling depend on the mini-game type and the
 * current instrument.
 */
using System.Collections;
using UnityEngine;

public class MiniGameScore : MonoBehaviour {
    public UILabel scoreText;

    public UISprite icon;

    public Animation numberAnimation;

    public UISprite[] stars;

    public Font boldFont;

    public int totalAmountOfNotes;

    private int score = 0;

    private string extraString;
    /// <summary>
    /// maxScore stays 0 until OnSetMaxScore fires, and extraString stays null, which concatenates
    /// as empty text.
    /// </summary>
    private int maxScore;

    void Awake() {
        MiniGameGeneralLogic.OnScore_Reset += Reset;
        MiniGameGeneralLogic.OnScore_Add += Add;
        MiniGameGeneralLogic.OnSetMaxScore += SetExtraText;
    }

    void OnDestroy() {
        MiniGameGeneralLogic.OnScore_Reset -= Reset;
        MiniGameGeneralLogic.OnScore_Add -= Add;
        MiniGameGeneralLogic.OnSetMaxScore -= SetExtraText;
    }

    void Start() {
        Init();

        // Piano lick play uses a larger label, and switches to the bold font only when one is
        // assigned.
        if (ProfileManager.CurrentInstrument == Instrument.Piano && MiniGameMain.MiniGameType == MiniGameCommon.MiniGameType.Lick_Play) {
            scoreText.fontSize = 70;
            if (boldFont != null) {
                scoreText.trueTypeFont = boldFont;
            }
        }
    }

    private void Init() {
        // Lick play shows a repeats icon at a fixed position; every other type shows a chord icon
        // sized 128, with its own sprite for piano.
        if (MiniGameMain.MiniGameType == MiniGameCommon.MiniGameType.Lick_Play) {
            icon.gameObject.SetActive(true);
            icon.transform.localPosition = new Vector3(114, -115, 0);
            icon.spriteName = "iconRepeats";
            icon.width = 100;
            icon.height = 100;
        } else {
            icon.gameObject.SetActive(true);
            icon.width = 128;
            icon.height = 128;
            switch (ProfileManager.CurrentInstrument) {
                case Instrument.Guitar:
                case Instrument.Bass:
                case Instrument.Ukulele:
                    icon.spriteName = "IconChordDiagrams";
                    break;
                case Instrument.Piano:
                    icon.spriteName = "iconPianoChord";
                    break;
                default:
                    icon.spriteName = "IconChordDiagrams";
                    break;
            }
        }
    }

    private void Reset() {
        Set(0);
    }

    private void SetExtraText(int max) {
        maxScore = max;
        if (MiniGameMain.MiniGameType == MiniGameCommon.MiniGameType.Lick_Play) {
            // Lick play always uses " of max", so max 4 gives "1 of 4". Other types pick the
            // suffix by mode, and None or Combo show the bare number.
            extraString = " of " + max;
        } else {
            switch (MiniGameMain.MiniGameMode) {
                case MiniGameCommon.MiniGameMode.None:
                case MiniGameCommon.MiniGameMode.Combo:
                    extraString = string.Empty;
                    break;
                case MiniGameCommon.MiniGameMode.Practice:
                case MiniGameCommon.MiniGameMode.Once:
                case MiniGameCommon.MiniGameMode.Round:
                    extraString = " / " + max;
                    break;
                default:
                    extraString = string.Empty;
                    break;
            }
        }
    }

    private void Set(int score) {
        this.score = score;

        switch (MiniGameMain.MiniGameMode) {
            case MiniGameCommon.MiniGameMode.Practice:
            case MiniGameCommon.MiniGameMode.Once:
            case MiniGameCommon.MiniGameMode.Round:

                // These modes show the next item number, capped at the maximum: with maxScore 5,
                // score 3 shows "4 / 5" and score 5 shows "5 / 5".
                if (this.score + 1 <= maxScore) {
                        scoreText.text = (this.score + 1) + extraString;
                } else {
                    scoreText.text = this.score + extraString;
                }
                break;
            default:
                // Outside those modes, lick play shows score plus one with no cap, and other types
                // show the raw count.
                if (MiniGameMain.MiniGameType == MiniGameCommon.MiniGameType.Lick_Play) {
                    scoreText.text = (this.score + 1) + extraString;
                } else {
                    scoreText.text = this.score + extraString;
                }
                break;
        }
    }

    private void Add() {
        // The count changes now and the label catches up in AddScore after 0.1 seconds, so rapid
        // Adds each display the latest count.
        score++;
        StartCoroutine("AddScore");
    }

    private IEnumerator AddScore() {
        numberAnimation.Play("ScoreAdd");
        yield return new WaitForSeconds(0.1f);
        Set(score);
    }
}
