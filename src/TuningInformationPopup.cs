/*
 * Tuning and capo popup opened before a song: Show opens the page, then fills its texts from the
 * tuning flag, capo position and strings passed in, picking one of four title and message pairs.
 * Each button hands a TuningInfoPopupStatus to TunerController.CloseTuningInfos and closes the
 * page; only Play then runs the stored callback. The simplifiedTuning flag swaps the Play button
 * for the Tune button, and transposeAvailable shows or hides Transpose.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Pop-up for showing necessary information to setup the guitar before playing.
/// For example, to set the tuning, place the capo on a certain fret etc.
/// </summary>
public class TuningInformationPopup : SimpleMenuPage<TuningInformationPopup>
{
    private const string TitleCapo = "This song uses a capo";

    private const string TitleAlternativeTuning = "This song uses alternative tuning";

    private const string TitleAlternativeTuningWithCapo = "This song uses alternative tuning and a capo";

    private const string TitleNoAlternativeTuningNoCapo = "This song uses standard tuning";

    private const string TitleStandardTuning = "Standard tuning";

    private const string MessageCapo = "Place a capo before playing this song";

    private const string MessageAlternativeTuning = "Tune your instrument before playing this song";

    private const string MessageAlternativeTuningWithCapo = "Tune your instrument and then place a capo before playing this song";

    private const string MessageNoAlternativeTuningNoCapo = "Tune your instrument before playing this song";

    /// <summary>
    /// A static flag shared by every instance. While set, the tuner does not open this popup for
    /// alternate tunings or a capo alone.
    /// </summary>
    public static bool IsLocked { get; set; }

    public Text TitleText;

    public Text MessageText;

    public Text StringsText;

    public Text CapoFretText;

    public Button TransposeButton;

    public Button TuneButton;

    public Button PlayButton;

    /// <summary>
    /// Set on every Initialize, so a later Show without a callback clears an earlier one.
    /// </summary>
    private Action playCallback;

    public static void Show(bool useAlternativeTuning, int capoPosition, bool transposeAvailable, bool simplifiedTuning, string tuningNoteNames, string tuningOffsets, Action playCallback = null)
    {
        SimpleMenuPage<TuningInformationPopup>.Show();
        // Initialize needs Instance, so it runs after the base Show.
        Instance.Initialize(useAlternativeTuning, capoPosition, transposeAvailable, simplifiedTuning, tuningNoteNames, tuningOffsets, playCallback);
    }

    private void Initialize(bool useAlternativeTuning, int capoPosition, bool transposeAvailable, bool simplifiedTuning, string tuningNoteNames, string tuningOffsets, Action callback)
    {
        this.playCallback = callback;

        // Branch order matters: tuning with capo first, then tuning alone, then capo alone.
        // Example: alternative tuning and capo 3 gives the tuning-with-capo title followed by
        // tuningNoteNames, the offsets string in StringsText and the capo text for fret 3; a capo
        // of 0 or below counts as no capo.
        if (useAlternativeTuning && capoPosition > 0)
        {
            TitleText.text = TitleAlternativeTuningWithCapo + tuningNoteNames;
            MessageText.text = MessageAlternativeTuningWithCapo;
            StringsText.text = tuningOffsets;
            CapoFretText.text = GetCapoText(capoPosition);
        }
        else if (useAlternativeTuning)
        {
            TitleText.text = TitleAlternativeTuning + tuningNoteNames;
            MessageText.text = MessageAlternativeTuning;
            StringsText.text = tuningOffsets;
            CapoFretText.text = "NO CAPO";
        }
        else if (capoPosition > 0)
        {
            TitleText.text = TitleCapo;
            MessageText.text = MessageCapo;
            // Standard tuning shows the fixed label in place of per-string offsets.
            StringsText.text = TitleStandardTuning;
            CapoFretText.text = GetCapoText(capoPosition);
        }
        else
        {
            TitleText.text = TitleNoAlternativeTuningNoCapo;
            MessageText.text = MessageNoAlternativeTuningNoCapo;
            StringsText.text = TitleStandardTuning;
            CapoFretText.text = "NO CAPO";
        }

        // MUSICREF-738: Hide the strings and capo fret text if there is nothing to show.
        StringsText.gameObject.SetActive(StringsText.text != string.Empty);
        CapoFretText.gameObject.SetActive(CapoFretText.text != string.Empty);

        // Exactly one of Play and Tune is shown, chosen by simplifiedTuning.
        PlayButton.gameObject.SetActive(!simplifiedTuning);
        TuneButton.gameObject.SetActive(simplifiedTuning);
        TransposeButton.gameObject.SetActive(transposeAvailable);
    }

    // Called from UGUI
    public override void OnBackPressed()
    {
        // Each exit reports a distinct status so TunerController can tell back, transpose, tune
        // and play apart.
        TunerController.Instance.CloseTuningInfos(TunerController.TuningInfoPopupStatus.ClosedUserChoseToGoBack);
        Close();
    }

    // Called from UGUI
    public void OnTransposePressed()
    {
        TunerController.Instance.CloseTuningInfos(TunerController.TuningInfoPopupStatus.ClosedUserChoseToTranspose);
        Close();
    }

    // Called from UGUI
    public void OnTunePressed()
    {
        TunerController.Instance.CloseTuningInfos(TunerController.TuningInfoPopupStatus.ClosedUserChoseToTune);
        Close();
    }

    // Called from UGUI
    public void OnPlayPressed()
    {
        TunerController.Instance.CloseTuningInfos(TunerController.TuningInfoPopupStatus.Closed);
        // The callback runs after Close, and only from Play; the other exits never invoke it.
        Close();

        if (playCallback != null)
        {
            playCallback();
        }
    }

    private string GetCapoText(int capoPosition)
    {
        // Capo positions: "1st", "2nd", "3rd", "4th", "5th"... etc.
        var capoSuffix = StringFormatter.GetOrdinalSuffix(capoPosition).ToUpper();
        // Example: position 2 with a suffix of nd gives CAPO ON 2ND FRET, since the suffix is
        // upper-cased.
        return string.Format("CAPO ON {0}{1} FRET", capoPosition, capoSuffix);
    }
}
