/*
 * Shows the troubleshooting tips that fit the chosen instrument, its input type and the platform.
 * Start reads the instrument and type from TroubleshootInputMenu and builds the canvas. Update
 * polls the menu every frame and rebuilds only when the type changes; the instrument stays as read
 * in Start. Each rebuild hides every tip through CanvasInit, sets the instrument and type labels,
 * then turns on the tips for the matching flow and fills some texts with the lowercased instrument
 * name.
 */
using UnityEngine;
using UnityEngine.UI;

public class SolveScreenTroubleshootInput : MonoBehaviour
{
    /// <summary>
    /// Tip objects turned on or off per flow; several also carry a Text whose string is rewritten.
    /// </summary>
    public GameObject LabelInstrument;
    public GameObject LabelInstrumentType;
    public GameObject NotPlugged;
    public GameObject WrongInput;
    public GameObject NotRecognized;
    public GameObject AdjustGuitarVolume;
    public GameObject AdjustSynthVolume;
    public GameObject PlayingSoftly;
    public GameObject LowInput;
    public GameObject MicrophoneCovered;
    public GameObject SynthEffect;
    public GameObject MidiReplug;
    public GameObject MidiConnector;
    public GameObject MidiCanYouHear;
    public GameObject QuietLocation;
    public GameObject LowInputGuitarAdapter;

    /// <summary>
    /// Detail texts beside the tips, filled with sentences that name the instrument.
    /// </summary>
    public Text adjustGuitarVolumeTextObject;
    public Text notPluggedTextObject;
    public Text notRecognizedTextObject;
    public TroubleshootInputMenu troubleshootMenu;
    public CanvasGroup label;
    
    /// <summary>
    /// Taken from the menu in Start, where the canvas is first built; Update rebuilds it only when
    /// the menu's type changes.
    /// </summary>
    private InstrumentType instrumentType;
    private Instrument instrument;
    /// <summary>
    /// Lowercased enum name, so Guitar becomes "guitar", spliced into tip sentences.
    /// </summary>
    private string instrumentString;

    private void Start()
    {
        instrument = troubleshootMenu.instrument;
        instrumentString = instrument.ToString().ToLower();
        instrumentType = troubleshootMenu.instrumentType;
        UpdateCanvas();
    }

    private void Update()
    {
        // Comparing against the cached type limits the rebuild to frames where the menu's choice
        // has actually changed.
        if (instrumentType != troubleshootMenu.instrumentType)
        {
            // Store the new type before rebuilding, because UpdateCanvas branches on this field
            // rather than on the menu.
            instrumentType = troubleshootMenu.instrumentType;
            UpdateCanvas();
        }
    }

    /// <summary>
    /// Resets all texts in the canvas to be inactive
    /// </summary>
    private void CanvasInit()
    {
        NotPlugged.SetActive(false);
        WrongInput.SetActive(false);
        NotRecognized.SetActive(false);

        AdjustGuitarVolume.SetActive(false);
        AdjustSynthVolume.SetActive(false);

        PlayingSoftly.SetActive(false);
        LowInput.SetActive(false); 
        MicrophoneCovered.SetActive(false);
        SynthEffect.SetActive(false);
        
        MidiReplug.SetActive(false);
        MidiConnector.SetActive(false);
        MidiCanYouHear.SetActive(false);
        QuietLocation.SetActive(false);
        LowInputGuitarAdapter.SetActive(false);
    }

    /// <summary>
    /// Selects and adjust texts appropriate to the instrument type and operating system
    /// </summary>
    private void UpdateCanvas()
    {
        // Hiding every tip first means tips from the previous type never linger after a rebuild.
        CanvasInit();

        if (instrument == Instrument.Keyboard && instrumentType == InstrumentType.MIDI)
        {
            LabelInstrument.GetComponent<Text>().text = "keyboard";
        }
        else
        {
            LabelInstrument.GetComponent<Text>().text = instrumentString;            
        }

        // Uses the enum name as written, not lowercased like the instrument label.
        LabelInstrumentType.GetComponent<Text>().text = troubleshootMenu.instrumentType.ToString();
        // The label group is shown on every rebuild, whatever flow follows.
        label.gameObject.SetActive(true);

        // ACOUSTIC FLOW
        if (instrumentType == InstrumentType.Acoustic)
        {
            // Desktop platforms are tested before Mobile. Here and in the electric flow, only the
            // labels show on a platform that matches neither, or for an instrument other than
            // guitar, bass, ukulele or keyboard.
            if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
            {
                if (instrument == Instrument.Guitar || instrument == Instrument.Bass || instrument == Instrument.Ukulele)
                {
                    // Acoustic stringed instruments on desktop get three tips; a keyboard gets the
                    // same minus PlayingSoftly.
                    PlayingSoftly.SetActive(true);
                    WrongInput.SetActive(true);
                    LowInput.SetActive(true);
                }
                else if (instrument == Instrument.Keyboard)
                {
                    WrongInput.SetActive(true);
                    LowInput.SetActive(true);
                }
            }
            else if (PlatformDefines.Mobile)
            {
                // Acoustic stringed instruments on mobile get the soft-playing and quiet-location
                // tips; a keyboard gets only the first.
                if (instrument == Instrument.Guitar || instrument == Instrument.Bass || instrument == Instrument.Ukulele)
                {
                    PlayingSoftly.SetActive(true);
                    QuietLocation.SetActive(true);
                }
                else if (instrument == Instrument.Keyboard)
                {
                    PlayingSoftly.SetActive(true);
                }
            }
        }

        // ELECTRIC FLOWS
        if (instrumentType == InstrumentType.Electric)
        {
            if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
            {
                if (instrument == Instrument.Guitar || instrument == Instrument.Bass || instrument == Instrument.Ukulele)
                {
                    NotPlugged.SetActive(true);
                    WrongInput.SetActive(true);
                    NotRecognized.SetActive(true);

                    // The line breaks are part of the strings and shape the layout; for a bass the
                    // heading reads "Your bass is not" and then "plugged in".
                    var notPluggedText = "Your " + instrumentString + " is not\nplugged in";
                    var notPluggedTextObjectText = "When playing with an\nElectric " + instrumentString + ", you should\nplug it into your computer\nusing an external audio\ndevice. If that's not\npossible, try at least\nplaying with headphones.";
                    var notRecognizedText = "When using a guitar adapter, make sure to plug in headphones and your " + instrumentString + " before connecting the adapter into your computer.";

                    NotPlugged.GetComponent<Text>().text = notPluggedText;
                    notPluggedTextObject.text = notPluggedTextObjectText;
                    notRecognizedTextObject.text = notRecognizedText;
                }
                else if (instrument == Instrument.Keyboard)
                {
                    // An electric keyboard on desktop gets the synth volume, input and effect
                    // tips, with no text rewritten.
                    AdjustSynthVolume.SetActive(true);
                    WrongInput.SetActive(true);
                    SynthEffect.SetActive(true);
                }
            }
            else if (PlatformDefines.Mobile)
            {
                if (instrument == Instrument.Guitar || instrument == Instrument.Bass || instrument == Instrument.Ukulele)
                {
                    // On mobile, stringed instruments get no WrongInput or NotRecognized tip; the
                    // guitar volume tip and its detail carry the instrument name instead.
                    var adjustGitaarVolumeText = "Adjust " + instrumentString + "\nvolume";
                    var adjustGitaarVolumeTextObjectText = "The volume knobs of your\n" + instrumentString + " might be turned too\nlow. Turn up the volume to\nsee if that helps.";

                    NotPlugged.SetActive(true);
                    AdjustGuitarVolume.SetActive(true);
                    LowInputGuitarAdapter.SetActive(true);

                    AdjustGuitarVolume.GetComponent<Text>().text = adjustGitaarVolumeText;
                    adjustGuitarVolumeTextObject.text = adjustGitaarVolumeTextObjectText;
                }
                if (instrument == Instrument.Keyboard)
                {
                    AdjustSynthVolume.SetActive(true);
                    SynthEffect.SetActive(true);
                }
            }
        }

        // MIDI FLOW
        if (instrumentType == InstrumentType.MIDI)
        {
            // The MIDI flow ignores which instrument is chosen; desktop adds the connector tip to
            // the replug tip that mobile also shows.
            if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
            {
                MidiReplug.SetActive(true);
                MidiConnector.SetActive(true);
            }
            else if (PlatformDefines.Mobile)
            {
                MidiReplug.SetActive(true);
            }
        }
    }
}
