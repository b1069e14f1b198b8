/*
 * Refreshes the final troubleshooting screen whenever the base class's shouldUpdateCanvas flag is
 * raised. The update sets a prompt for the current instrument and shows the MIDI or the volume
 * check mark, depending on the instrument type of the active troubleshooting flow.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalCheckScreen : TroubleshootCanvasUpdater<FinalCheckScreen>
{
    public GameObject VolumeCheckMark;
    public GameObject MidiCheckMark;
    public Text PlayChordOrNoteLabel;

    private TroubleshootInstrumentType instrumentType;

    // Handling state transition update here.
    void Update ()
    {
        // The refresh runs once per request, because UpdateFinalCheckScreenCanvas clears the flag.
        if (!shouldUpdateCanvas) return;

        UpdateMenuType();

        // In input-troubleshoot mode the type comes from the input state; in any other mode it
        // comes from the clipping state.
        instrumentType = menuType == InputTroubleshootMenuType.InputTroubleshoot? troubleshootInput.instrumentType : troubleshootClipping.instrumentType;

        UpdateFinalCheckScreenCanvas();
    }

    void UpdateFinalCheckScreenCanvas()
    {
        shouldUpdateCanvas = false;

        string instrumentStr;
        // Guitar, bass, ukulele and piano get their own prompt; every other instrument gets the
        // generic wording.
        switch (ProfileManager.CurrentInstrument)
        {
            case Instrument.Guitar:
                instrumentStr = "Strum your guitar to see if we can hear you.";
                break;
            case Instrument.Bass:
                instrumentStr = "Strum your bass to see if we can hear you.";
                break;
            case Instrument.Ukulele:
                instrumentStr = "Strum your ukelele to see if we can hear you.";
                break;
            case Instrument.Piano:
                instrumentStr = "Play your piano to see if we can hear you.";
                break;
            default:
                instrumentStr = "Play your instrument to see if we can hear you.";
                break;
        }
        PlayChordOrNoteLabel.text = instrumentStr;
        
        // Exactly one mark is visible: MIDI shows the MIDI mark, and every other type shows the
        // volume mark.
        if (instrumentType == TroubleshootInstrumentType.MIDI)
        {
            MidiCheckMark.gameObject.SetActive(true);
            VolumeCheckMark.gameObject.SetActive(false);
        }
        else
        {
            MidiCheckMark.gameObject.SetActive(false);
            VolumeCheckMark.gameObject.SetActive(true);
        }
    }
}
