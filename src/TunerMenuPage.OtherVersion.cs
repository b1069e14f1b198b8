/*
 * Menu page for the tuner. Opening it requests microphone recording from the feeder, and closing
 * it disposes that request. The static Show overloads report analytics events, open the page and
 * store a callback that runs on back press. ShowTutorial opens it from onboarding, re-anchors
 * content and buttons, and hides the listed objects.
 */
using System;
using System.Collections.Generic;
using P31RestKit;
using Drasaren.Microphone;
using UnityEngine;
using UnityEngine.UI;


public class TunerMenuPage : SimpleMenuPage<TunerMenuPage> {

    private IDisposable recordingHandle;

    public Canvas tunerCanvas;

    public Canvas controlsCanvas;

    public GameObject[] disableInTutorial;

    private Action callback;

    void Start() {
        // Keeps the controls canvas drawn above the tuner canvas.
        controlsCanvas.sortingOrder = tunerCanvas.sortingOrder + 1;
    }

    protected override void Open() {
        base.Open();

        MicSignalFeeder feeder = LanleTor.Instance.GetFeeder();

        // Holds at most one recording handle; a repeat Open while one is held, or a missing
        // feeder, requests nothing.
        if(recordingHandle == null && feeder != null) {
            recordingHandle = feeder.RequestRecording();
        }
    }

    protected override void Close() {
        base.Close();
        Disposable.SafeDispose(ref recordingHandle);
    }

    public static void Show(TunerSource source, Action callback = null) {

        Show(source.ToString(), callback);

        // During main gameplay, passes false to ShowVideoIfPresent when the tuner opens.
        if ((SingletonBehaviour<MainGameplayController>.Instance != null) &&
            SingletonBehaviour<MainGameplayController>.Instance.InMainGamePlay == true)
        {
            SingletonBehaviour<MainGameplayController>.Instance.ShowVideoIfPresent(false);
        }
    }

    public static void Show(string source, Action callback = null) {

        LegacyFirebaseAnalytics.ReportEvent("Tuner Opened", "Game", string.Empty, new Dictionary<string, string> { { "Tuner Opened Source",  source} }, false, true);
        
        LegacyFirebaseAnalytics.ReportCustomEvent("Tuner", new Dictionary<string, string> { { "Source", source} });


        Show();
        // Set after Show() so Instance exists; each Show replaces any earlier callback, null
        // included.
        Instance.callback = callback;
    }

    public static void ShowTutorial() {
        Show(TunerSource.Onboarding);

        SetAnchors((RectTransform)Instance.Content.transform);
        SetAnchors((RectTransform)Instance.Buttons.transform);

        foreach (GameObject go in Instance.disableInTutorial) {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the left edge at 33% of the parent and zeroes the offsets, so the rect fills its
    /// anchors exactly.
    /// </summary>
    static void SetAnchors(RectTransform content) {
        // Set the tutorial on top of the nagivation bar.
        content.anchorMin = new Vector2(0.33f, 0f);
        content.anchorMax = new Vector2(1f, 1f);

        content.offsetMin = Vector2.zero;
        content.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// An open choice popup gets the back press first. Then, if gameplay reports the tuner open,
    /// gameplay closes it and the callback is not run; otherwise the page closes and the callback
    /// runs.
    /// </summary>
    public override void OnBackPressed() {
        if(InterpolatedMenuPage<GenericChoicePopup>.Visible) {
            MenuPage<GenericChoicePopup>.Instance.OnBackPressed();
        }

        if (SingletonBehaviour<MainGameplayController>.Instance != null &&
            SingletonBehaviour<MainGameplayController>.Instance.InTuner == true) {
            SingletonBehaviour<MainGameplayController>.Instance.CloseTuner();
        }
        else {
            base.OnBackPressed();
            if (callback != null)
            {
                callback();
            }
        }
    }

    public void OpenAudioSetup() {
        SimpleMenuPage<AudioSetupMenuPage>.Show();
    }
}
