using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Sequencer = Privaren.Sequencer;

public class TranscriptionLevelMenuPage : SimpleMenuPage<TranscriptionLevelMenuPage> {

    [SerializeField] GameObject intermediateButton = null;
    [SerializeField] GameObject intermediateLine = null;
    [SerializeField] GameObject advancedButton = null;
    [SerializeField] GameObject advancedLine = null;


    Action<Sequencer.TranscriptionDifficulty> callback;
    Sequencer.TranscriptionDifficulty easyMode;
    Sequencer.TranscriptionDifficulty intermediateMode;
    Sequencer.TranscriptionDifficulty advancedMode;

    /// <summary>
    /// The base Show runs first so Instance exists before its fields are set. Undefined hides the
    /// intermediate or advanced button and its line. Easy is always shown.
    /// </summary>
    public static void Show(Action<Sequencer.TranscriptionDifficulty> callback, Sequencer.TranscriptionDifficulty easyMode, Sequencer.TranscriptionDifficulty intermediateMode, Sequencer.TranscriptionDifficulty advancedMode) {
        SimpleMenuPage<TranscriptionLevelMenuPage>.Show();
        Instance.easyMode = easyMode;
        Instance.advancedMode = advancedMode;
        Instance.intermediateMode = intermediateMode;
        Instance.callback = callback;

        Instance.intermediateButton.SetActive(intermediateMode != Sequencer.TranscriptionDifficulty.Undefined);
        Instance.intermediateLine.SetActive(intermediateMode != Sequencer.TranscriptionDifficulty.Undefined);
        Instance.advancedButton.SetActive(advancedMode != Sequencer.TranscriptionDifficulty.Undefined);
        Instance.advancedLine.SetActive(advancedMode != Sequencer.TranscriptionDifficulty.Undefined);
    }
    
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
    /// The page is closed before the callback runs, so the callback may open another page.
    /// </summary>
    void HandleTranscriptionClick(Sequencer.TranscriptionDifficulty mode) {
        Close();
        if(callback != null) {
            callback(mode);
        }
    }

}
