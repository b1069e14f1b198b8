/*
 * Lets the user pick one of up to three transcription levels and reports the chosen mode to a
 * callback. Show stores the mode behind each button and hides the intermediate and advanced
 * buttons, with their lines, when their mode is Undefined; the easy button is left as it is.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class TranscriptionLevelMenuPage : SimpleMenuPage<TranscriptionLevelMenuPage> {

    [SerializeField] GameObject intermediateButton = null;
    [SerializeField] GameObject intermediateLine = null;
    [SerializeField] GameObject advancedButton = null;
    [SerializeField] GameObject advancedLine = null;


    Action<TranscriptionService.TranscriptionMode> callback;
    TranscriptionService.TranscriptionMode easyMode;
    TranscriptionService.TranscriptionMode intermediateMode;
    TranscriptionService.TranscriptionMode advancedMode;

    public static void Show(Action<TranscriptionService.TranscriptionMode> callback, TranscriptionService.TranscriptionMode easyMode, TranscriptionService.TranscriptionMode intermediateMode, TranscriptionService.TranscriptionMode advancedMode) {
        // The base Show runs first so that Instance is available before its fields are set.
        SimpleMenuPage<TranscriptionLevelMenuPage>.Show();
        Instance.easyMode = easyMode;
        Instance.advancedMode = advancedMode;
        Instance.intermediateMode = intermediateMode;
        Instance.callback = callback;

        Instance.intermediateButton.SetActive(intermediateMode != TranscriptionService.TranscriptionMode.Undefined);
        Instance.intermediateLine.SetActive(intermediateMode != TranscriptionService.TranscriptionMode.Undefined);
        Instance.advancedButton.SetActive(advancedMode != TranscriptionService.TranscriptionMode.Undefined);
        Instance.advancedLine.SetActive(advancedMode != TranscriptionService.TranscriptionMode.Undefined);
    }
    
    /// <summary>
    /// Each button handler forwards the mode that Show stored for its level.
    /// </summary>
    public void HandleEasyTranscriptionClick() {
        HandleTranscriptionClick(easyMode);
    }

    public void HandleIntermediateTranscriptionClick() {
        HandleTranscriptionClick(intermediateMode);
    }

    public void HandleAdvancedTranscriptionClick() {
        HandleTranscriptionClick(advancedMode);
    }


    /// <summary>
    /// The page closes before the callback runs; with no callback, a click only closes the page.
    /// </summary>
    void HandleTranscriptionClick(TranscriptionService.TranscriptionMode mode) {
        Close();
        if(callback != null) {
            callback(mode);
        }
    }

}
