/*
 * Asks what kind of piano the user has and reports the answer through a callback. Show first
 * checks the MIDI device list once; if it already holds devices, Show answers Midi, sends
 * analytics, calls back and hides without opening. Otherwise it stores the callback, opens the
 * page, and keeps a subscription that answers Midi whenever devices appear. HandleAnswer logs the
 * answer, records it, and then either shows the result view, for MIDI without direct support, or
 * calls Continue, which passes chosenType to the callback. Back returns from the result view to
 * the question, or otherwise closes and reports Unknown.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class WhatIsYourPianoSetupScreen : AnimatedMenuPage<WhatIsYourPianoSetupScreen>
{
    public float TransitionSpeed = 4.0f;
    public CanvasGroup QuestionView;
    public CanvasGroup ResultView;
    public GameObject MidiPiano;
    public Text ResultText;
    public Text ResultScreenTitle;

    private Action<PianoType> callback;
    private CanvasGroup currentView;
    private MidiDeviceManager midiDeviceManager;
    private PianoType chosenType;

    private const string NoPianoSelectedText = "Unfortunately, we require a real instrument to use Privaren";
    private const string NoPianoSelectedTitleText ="You will need a piano";
    private const string MidiNotSupportedTitleText = "MIDI not supported";
    /// <summary>
    /// This is the result text shown when MIDI is chosen but MidiDeviceManager.SupportsMidi is
    /// false.
    /// </summary>
    private const string MidiNotSupportedText = "Can your keyboard make sound?\n\nYour device doesn’t have direct\nMIDI support, but as long as your keyboard\nmakes sound you’re good to go.";

    /// <summary>
    /// Zenject calls this on injection to supply the device manager that Show subscribes to.
    /// </summary>
    [Inject]
    private void Initialize(MidiDeviceManager midiDeviceManager)
    {
        this.midiDeviceManager = midiDeviceManager;
    }

    public static void Show(Action<PianoType> callback)
    {
        // Create instance first

        CreateInstance();

        bool foundPianoAutomatically = false;

        // See if midi device got connected during the time the user was viewing the other
        // welcome screens
        MenuPage<WhatIsYourPianoSetupScreen>.Instance.midiDeviceManager
        .Devices
        .First()
        .Where(x => x.Count > 0)
        .Subscribe(_ =>
        {
            // The check right after Subscribe sees true only if a non-empty device list arrived
            // during the Subscribe call itself.
            foundPianoAutomatically = true;
            SendAnalyticEvents(PianoType.Midi);
            callback(PianoType.Midi);
            Hide();
        });

        // Device connected right after the note above got set. No need to show menu after all
        if (foundPianoAutomatically)
            return;

        // Store callback
        MenuPage<WhatIsYourPianoSetupScreen>.Instance.callback = callback;

        // Show the menu
        MenuPage<WhatIsYourPianoSetupScreen>.Instance.Open();

        // Answer to piano question based on any connected midi devices
        MenuPage<WhatIsYourPianoSetupScreen>.Instance
        .midiDeviceManager
        .Devices
        .Where(x => x.Count > 0)
        .Subscribe(_ =>
        {
            // AddTo ties this subscription to the instance, so it is disposed when the instance is
            // destroyed.
            MenuPage<WhatIsYourPianoSetupScreen>.Instance.HandleAnswer(PianoType.Midi);
        }).AddTo(MenuPage<WhatIsYourPianoSetupScreen>.Instance);
    }

    public static void Hide()
    {
        // Only close the menu
        if (MenuPage<WhatIsYourPianoSetupScreen>.Instance == null)
            return;

        MenuPage<WhatIsYourPianoSetupScreen>.Instance.Close();
    }

    private static void SendAnalyticEvents(PianoType answer)
    {
        Dictionary<string, object> setupAnswered = new Dictionary<string, object>();
        // hasPiano is false only for NoInstrument; Unknown, Midi and the other types count as
        // true.
        setupAnswered["hasPiano"] = answer == PianoType.NoInstrument ? false : true;
        setupAnswered["pianoType"] = answer;

        AnalyticsLogger.LogCustomEvent("User Setup Answered", setupAnswered);

        if (answer == PianoType.NoInstrument)
        {
            // Only the no-instrument answer also logs a screen view.
            AnalyticsHelper.MenuScreenViewed("Piano Selection");
        }
    }

    private void Start()
    {
        // Show setup question on startup
        QuestionView.alpha = 0.0f;
        // Both views start invisible, and currentView is still null when ShowView first runs.
        ResultView.alpha = 0.0f;
        ShowView(QuestionView);
    }

    private void ShowView(CanvasGroup viewToShow)
    {
        CanvasGroupFader.CrossFade(currentView, viewToShow, TransitionSpeed);
        currentView = viewToShow;
    }

    public override void OnBackPressed()
    {
        if (currentView == ResultView)
        {
            ShowView(QuestionView);
        }
        else
        {
            base.OnBackPressed();
            // Leaving through back reports Unknown instead of a chosen type.
            callback(PianoType.Unknown);
        }
    }

    private void ShowResultScreen(string title, string text)
    {
        ResultScreenTitle.text = title;
        ResultText.text = text;

        ShowView(ResultView);
    }
        

    private void HandleAnswer(PianoType answer)
    {
        SendAnalyticEvents(answer);
        chosenType = answer;

        // Only a MIDI answer on a device without MIDI support stops at the result screen; every
        // other answer goes straight to the callback.
        if (answer == PianoType.Midi && !MidiDeviceManager.SupportsMidi)
        {
            ShowResultScreen(MidiNotSupportedTitleText, MidiNotSupportedText);
        }
        else {
            Continue();
        }   
    }

    public void UserPressedAcousticPiano()
    {
        HandleAnswer(PianoType.Acoustic);
    }

    public void UserPressedElectricPiano()
    {
        HandleAnswer(PianoType.Electric);
    }

    public void UserPressedMidi()
    {
        HandleAnswer(PianoType.Midi);
    }

    public void UserPressedNoPiano()
    {
        HandleAnswer(PianoType.NoInstrument);
    }

    public void Continue()
    {
        // Continue reports the last answer passed to HandleAnswer.
        if (callback != null)
            callback(chosenType);
    }
}
