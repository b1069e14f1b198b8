/*
 * Shows the low or missing input troubleshooting hints for the current instrument, the input type
 * picked in TroubleshootInputMenu and the platform. Like the clipping screen, it caches the input
 * type, rebuilds only on change, and starts each rebuild by hiding every hint in CanvasInit.
 * UpdateCanvas then branches on input type (acoustic, electric, MIDI), platform (desktop or
 * mobile) and instrument (guitar family or piano), switching hints on and writing
 * instrument-specific text into several of them. MIDI hints depend on the platform alone, not on
 * the instrument.
 */
using UnityEngine;
using UnityEngine.UI;
using InputType = TroubleshootInstrumentType;

public class SolveScreenTroubleshootInput : MonoBehaviour
{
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
    public Text adjustGuitarVolumeTextObject;
    public Text notPluggedTextObject;
    public Text notRecognizedTextObject;


    public TroubleshootInputMenu troubleshootMenu;
    public CanvasGroup label;

    private InputType instrumentType;

    /// <summary>
    /// Same as the clipping screen: built once at start, then rebuilt only when the menu's input
    /// type differs from the cached one.
    /// </summary>
    void Start()
    {
        instrumentType = troubleshootMenu.instrumentType;
        UpdateCanvas();
    }

    void Update()
    {

        var renew = troubleshootMenu.instrumentType;
        if (instrumentType != renew)
        {
            instrumentType = renew;
            UpdateCanvas();
        }

    }

    /// <summary>
    /// Every hint object toggled in UpdateCanvas is reset here; a new hint must be added to both
    /// places or it stays on from an earlier rebuild.
    /// </summary>
    void CanvasInit()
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

    void UpdateCanvas()
    {
        CanvasInit();

        Instrument instrument = ProfileManager.CurrentInstrument;
        // The lower-cased enum name is used in the labels and built sentences, for example
        // Instrument.Bass gives "bass" and AcousticGuitar gives "acousticguitar".
        string instrumentName = instrument.ToString().ToLower();
        // A piano on MIDI input is labelled "keyboard"; everything else uses the lower-case
        // enum name.
        if(instrument == Instrument.Piano && instrumentType == InputType.MIDI)
            LabelInstrument.GetComponent<Text>().text = "keyboard";
        else
            LabelInstrument.GetComponent<Text>().text = instrumentName;

        // Reads the menu directly; this equals the cached instrumentType, since Start and Update
        // assign the cache just before calling UpdateCanvas.
        LabelInstrumentType.GetComponent<Text>().text = troubleshootMenu.instrumentType.ToString();

        label.gameObject.SetActive(true);

        if (instrumentType == InputType.Acoustic)
        {

            #region PC
            // Desktop acoustic input: the guitar family and piano both get the wrong-input and
            // low-input hints, and only the guitar family also gets the playing-softly hint.
            if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
            {

                if (instrument == Instrument.Guitar ||
                    instrument == Instrument.Bass ||
                    instrument == Instrument.AcousticGuitar)
                {
                    PlayingSoftly.SetActive(true);
                    WrongInput.SetActive(true);
                    LowInput.SetActive(true);
                }
                else if (instrument == Instrument.Piano)
                {
                    WrongInput.SetActive(true);
                    LowInput.SetActive(true);
                }
            }

            #endregion

            #region Mobile
            else if (PlatformDefines.Mobile)
            {

                // Mobile acoustic input: playing-softly for both, plus the quiet-location hint for
                // the guitar family.
                if (instrument == Instrument.Guitar ||
                    instrument == Instrument.Bass ||
                    instrument == Instrument.AcousticGuitar)
                {
                    PlayingSoftly.SetActive(true);
                    QuietLocation.SetActive(true);
                }

                else if (instrument == Instrument.Piano)
                {
                    PlayingSoftly.SetActive(true);
                }


            }

            #endregion
        }

        if (instrumentType == InputType.Electric)
        {
            #region PC
            if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
            {

                if (instrument == Instrument.Guitar ||
                    instrument == Instrument.Bass ||
                    instrument == Instrument.AcousticGuitar)
                {
                    // Desktop electric guitar family: not-plugged, wrong-input and not-recognized
                    // hints, with texts built from the lower-case name.
                    NotPlugged.SetActive(true);
                    WrongInput.SetActive(true);
                    NotRecognized.SetActive(true);
                    string notPluggedText, notRecognizedText;
                    notRecognizedText = "When using a guitar adapter, make sure to plug in headphones and your " + instrumentName + " before connecting the adapter into your computer.";
                    // For a bass this reads "Your bass is not", then "plugged in" on a second
                    // line.
                    notPluggedText = "Your " + instrumentName + " is not\nplugged in";

                    string notPluggedReason = "When playing with an\nElectric " + instrumentName + ", you should\nplug it into your computer\nusing an external audio\ndevice. If that's not\npossible, try at least\nplaying with headphones.";

                    // The heading goes into the NotPlugged object's own Text, and the explanation
                    // into the separate notPluggedTextObject.
                    NotPlugged.GetComponent<Text>().text = notPluggedText;
                    notPluggedTextObject.text = notPluggedReason;
                    notRecognizedTextObject.text = notRecognizedText;
                }

                else if (instrument == Instrument.Piano)
                {
                    // Desktop electric piano gets the synth-volume, wrong-input and synth-effect
                    // hints, none of which get text from here.
                    AdjustSynthVolume.SetActive(true);
                    WrongInput.SetActive(true);
                    SynthEffect.SetActive(true);
                }
            }
            #endregion
            #region Mobile
            else if (PlatformDefines.Mobile)
            {
                if (instrument == Instrument.Guitar ||
                    instrument == Instrument.Bass ||
                    instrument == Instrument.AcousticGuitar)
                {
                    // For example "Adjust guitar" with "volume" on the next line;
                    // AdjustGuitarVolume gets text only in this branch.
                    string adjustText = "Adjust " + instrumentName + "\nvolume";
                    string adjustReason = "The volume knobs of your\n" + instrumentName + " might be turned too\nlow. Turn up the volume to\nsee if that helps.";
                    NotPlugged.SetActive(true);
                    AdjustGuitarVolume.SetActive(true);
                    LowInputGuitarAdapter.SetActive(true);


                    AdjustGuitarVolume.GetComponent<Text>().text = adjustText;
                    adjustGuitarVolumeTextObject.text = adjustReason;
                }

                // Not an else-if, but the guitar-family and piano checks cannot both match, so at
                // most one block runs.
                if (instrument == Instrument.Piano)
                {
                    AdjustSynthVolume.SetActive(true);
                    SynthEffect.SetActive(true);
                }


            }
            #endregion
        }

        // MIDI input shows the replug hint on both platform kinds, and the connector hint only on
        // desktop.
        if (instrumentType == InputType.MIDI)
        {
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
