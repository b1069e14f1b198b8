/*
 * Shows the troubleshooting tips that apply to the current input setup. Populate lets the base
 * class fill the heading and InstrumentString, hides every tip object, then turns on a subset
 * chosen by instrument type, platform and instrument; voice goes through UpdateVoiceItems instead.
 * The base class calls Populate again whenever the instrument type changes, so the reset in
 * CanvasInitialize keeps tips from an earlier type from staying visible. Some electric cases also
 * rewrite tip texts with the instrument name.
 */
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class TroubleshootSolveInputMenuPage : TroubleshootSolveMenuPage
{
    /// <summary>
    /// Tip objects toggled by Populate; NotPlugged and AdjustGuitarVolume also carry a Text
    /// component whose text Populate replaces.
    /// </summary>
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
    /// Detail text fields given instrument-specific messages in the electric branches.
    /// </summary>
    public Text AdjustGuitarVolumeTextObject;
    public Text NotPluggedTextObject;
    public Text NotRecognizedTextObject;

    /// <summary>
    /// Every tip starts hidden so each Populate shows only the set chosen for the current
    /// selection.
    /// </summary>
    private void CanvasInitialize()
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

    protected override void Populate()
    {
        // Runs first because the messages below use InstrumentString, which the base sets in its
        // Populate.
        base.Populate();

        CanvasInitialize();

        // Voice has its own mapping keyed on microphone type, so none of the instrument branches
        // apply.
        if (IsVoice) { UpdateVoiceItems(); return; }

        // The three type checks are independent ifs on one value, so at most one takes effect.
        // Within each, desktop means the macOS, Windows or Linux standalone build; a platform that
        // is neither desktop nor mobile shows no tips.
        if (InstrumentType == InstrumentUtilities.InstrumentType2.Acoustic)
        {
            if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
            {
                // Guitar, keys and piano share one set of tips; drums get a smaller set, and any
                // other instrument gets none here.
                if (Instrument == Instrument.Guitar || Instrument == Instrument.Keys || Instrument == Instrument.Piano)
                {
                    PlayingSoftly.SetActive(true);
                    WrongInput.SetActive(true);
                    LowInput.SetActive(true);
                }
                else
                {
                    if (Instrument == Instrument.Drums)
                    {
                        WrongInput.SetActive(true);
                        LowInput.SetActive(true);
                    }
                }
            }
            else
            {
                if (PlatformDefines.Mobile)
                {
                    // On mobile, guitar, keys and piano get the soft-playing and quiet-location
                    // tips; drums get only the soft-playing tip.
                    if (Instrument == Instrument.Guitar || Instrument == Instrument.Keys || Instrument == Instrument.Piano)
                    {
                        PlayingSoftly.SetActive(true);
                        QuietLocation.SetActive(true);
                    }
                    else
                    {
                        if (Instrument == Instrument.Drums)
                        {
                            PlayingSoftly.SetActive(true);
                        }
                    }
                }
            }
        }

        if (InstrumentType == InstrumentUtilities.InstrumentType2.Electric)
        {
            if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
            {
                if (Instrument == Instrument.Guitar || Instrument == Instrument.Keys || Instrument == Instrument.Piano)
                {
                    NotPlugged.SetActive(true);
                    WrongInput.SetActive(true);
                    NotRecognized.SetActive(true);

                    string notPluggedTextElectrical, notRecognizedText;

                    // Messages are rebuilt on each call from InstrumentString; for guitar the
                    // heading reads "Your guitar is not plugged in" with a line break after "not".
                    var adapterMessage = "When using a guitar adapter, make sure to plug in headphones and your "+InstrumentString+
                                " before connecting the adapter into your computer.";

                    notPluggedTextElectrical = "Your "+InstrumentString+" is not\nplugged in";
                    notRecognizedText = "When playing with an\nElectric "+InstrumentString+", you should\nplug it into your computer\nusing an external audio\ndevice. If that's not\npossible, try at least\nplaying with headphones.";

                    NotPlugged.GetComponent<Text>().text = notPluggedTextElectrical;
                    NotPluggedTextObject.text = notRecognizedText;
                    NotRecognizedTextObject.text =  adapterMessage; 
                }
                else
                {
                    // Electric drums on desktop get synth volume and synth effect tips rather than
                    // plugging tips.
                    if (Instrument == Instrument.Drums)
                    {
                        AdjustSynthVolume.SetActive(true);
                        WrongInput.SetActive(true);
                        SynthEffect.SetActive(true);
                    }
                }

            }
            else
            {
                if (PlatformDefines.Mobile)
                {
                    if (Instrument == Instrument.Guitar || Instrument == Instrument.Keys || Instrument == Instrument.Piano)
                    {
                        var adjustGuitarVolumeText = "Adjust "+InstrumentString+"\nvolume";

                        var adjustVolumeDescription = "The volume knobs of your\n"+InstrumentString+" might be turned too\nlow. Turn up the volume to\nsee if that helps.";

                        NotPlugged.SetActive(true);
                        AdjustGuitarVolume.SetActive(true);
                        LowInputGuitarAdapter.SetActive(true);
                        AdjustGuitarVolume.GetComponent<Text>().text = adjustGuitarVolumeText;
                        AdjustGuitarVolumeTextObject.text = adjustVolumeDescription;
                    }

                    // A separate if rather than else, but the instrument cannot be both, so at
                    // most one block runs.
                    if (Instrument == Instrument.Drums)
                    {
                        AdjustSynthVolume.SetActive(true);
                        SynthEffect.SetActive(true);
                    }

                }
            }
        }

        // MIDI tips depend only on the platform, not the instrument: desktop adds the connector
        // tip to the replug tip.
        if (InstrumentType == InstrumentUtilities.InstrumentType2.MIDI)
        {
            if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
            {
                MidiReplug.SetActive(true);
                MidiConnector.SetActive(true);
            }
            else
            {
                if (PlatformDefines.Mobile)
                {
                    MidiReplug.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Voice tips depend on microphone type and platform; only macOS standalone and mobile are
    /// handled, so voice on Windows or Linux, or with a type other than acoustic or electric, shows
    /// no tips.
    /// </summary>
    void UpdateVoiceItems()
    {
        if (PlatformDefines.StandaloneOSX)
        {
            switch (InstrumentType)
            {
                case InstrumentUtilities.InstrumentType2.Acoustic:
                    WrongInput.SetActive(true);
                    LowInput.SetActive(true);
                    QuietLocation.SetActive(true);
                    break;
                case InstrumentUtilities.InstrumentType2.Electric:
                    WrongInput.SetActive(true);
                    LowInput.SetActive(true);
                    break;
            }
        }
        else if (PlatformDefines.Mobile)
        {
            switch (InstrumentType)
            {
                case InstrumentUtilities.InstrumentType2.Acoustic:
                    PlayingSoftly.SetActive(true);
                    QuietLocation.SetActive(true);
                    break;
                case InstrumentUtilities.InstrumentType2.Electric:
                    PlayingSoftly.SetActive(true);
                    QuietLocation.SetActive(true);
                    break;
            }
        }
    }
}
