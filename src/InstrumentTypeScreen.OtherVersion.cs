/*
 * Refreshes the troubleshooting instrument screen, only when shouldUpdateCanvas is set. It takes
 * the instrument from the input or clipping troubleshooter depending on the menu type. The label
 * comes from the profile's current instrument, and the MIDI button is shown only for piano in
 * input troubleshooting.
 */
using UnityEngine;
using UnityEngine.UI;
using DSP;

public class InstrumentTypeScreen : TroubleshootCanvasUpdater<InstrumentTypeScreen>
{
    public GameObject LabelInstrument;
    public GameObject MidiButton;

    private Instrument instrument;
    private string instyp;

    void Update()
    {
        if (!shouldUpdateCanvas) return;

        UpdateMenuType();

        instrument = (menuType == TroubleshootMenuType.InputTroubleshoot) ? troubleshootInput.instrument : troubleshootClipping.instrument;

        UpdateInstrumentTypeScreenCanvas();
    }

    void UpdateInstrumentTypeScreenCanvas()
    {
        // Clearing the flag first means one request produces exactly one redraw.
        shouldUpdateCanvas = false;

        // The label uses the profile's instrument, not the instrument field chosen in Update.
        LabelInstrument.GetComponent<Text>().text = "What kind of " + ProfileManager.CurrentInstrument.DisplayString().ToLower() + " are you using right now?";

        if (menuType == TroubleshootMenuType.InputTroubleshoot && instrument == Instrument.Piano)
        {
            MidiButton.SetActive(true);
        }
        else
        {
            MidiButton.SetActive(false);
        }

    }
}
