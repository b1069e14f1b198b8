/*
 * Offers up to three difficulty choices for a transcription and reports the chosen chart usage.
 * Show creates the page, stores the three modes and the callback, hides the intermediate and
 * advanced buttons whose mode is Undefined, and then opens it. Each click handler closes the page
 * and then passes its stored mode to the callback.
 */
using System;
using UnityEngine;

public class TranscriptionLevelMenuPage : AnimatedMenuPage<TranscriptionLevelMenuPage>
{
    [SerializeField] private GameObject intermediateButton;
    [SerializeField] private GameObject intermediateLine;

    [SerializeField] private GameObject advancedButton;
    [SerializeField] private GameObject advancedLine;

    private Action<Transcription.ChartUsage> callback;
    private Transcription.ChartUsage easyMode;
    private Transcription.ChartUsage intermediateMode;
    private Transcription.ChartUsage advancedMode;

    public static void Show(Action<Transcription.ChartUsage> OnSelected, Transcription.ChartUsage easyMode, Transcription.ChartUsage intermediateMode, Transcription.ChartUsage advancedMode)
    {
        CreateInstance(null).ShowInstance(OnSelected, easyMode, intermediateMode, advancedMode);
    }

    private void ShowInstance(Action<Transcription.ChartUsage> OnSelected, Transcription.ChartUsage easyMode, Transcription.ChartUsage intermediateMode, Transcription.ChartUsage advancedMode)
    {
        this.easyMode = easyMode;
        this.advancedMode = advancedMode;
        this.intermediateMode = intermediateMode;
        this.callback = OnSelected;

        // Only the intermediate and advanced buttons depend on their modes; the easy button keeps
        // whatever visibility it already has.
        intermediateButton.SetActive(intermediateMode != Transcription.ChartUsage.Undefined);
        intermediateLine.SetActive(intermediateMode != Transcription.ChartUsage.Undefined);

        advancedButton.SetActive(advancedMode != Transcription.ChartUsage.Undefined);
        advancedLine.SetActive(advancedMode != Transcription.ChartUsage.Undefined);

        Open();
    }

    public void HandleEasyTranscriptionClick()
    {
        HandleTranscriptionClick(easyMode);
    }

    public void HandleIntermediateTranscriptionClick()
    {
        HandleTranscriptionClick(intermediateMode);
    }

    public void HandleAdvancedTranscriptionClick()
    {
        HandleTranscriptionClick(advancedMode);
    }

    private void HandleTranscriptionClick(Transcription.ChartUsage hallOfFameChartUsageParam)
    {
        // Closing comes first, so a callback that opens another page runs after Close has been
        // called on this one.
        Close();
        if (callback != null)
        {
            callback(hallOfFameChartUsageParam);
        }
    }
}
