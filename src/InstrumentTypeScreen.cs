using UnityEngine;
using UnityEngine.UI;

public class InstrumentTypeScreen : TroubleshootCanvasUpdater<InstrumentTypeScreen>
{
    public GameObject LabelInstrument;
    public GameObject MidiButton;

    void Update()
    {
        // The flag is cleared in UpdateInstrumentTypeScreenCanvas, so the canvas is rebuilt once
        // per request.
        if (!shouldUpdateCanvas) return;

        // We need to know which menu we started in to determine which menu to go to
        // when a specific choice is made.
        UpdateMenuType();

        UpdateInstrumentTypeScreenCanvas();
    }

    void UpdateInstrumentTypeScreenCanvas()
    {
        shouldUpdateCanvas = false;

        Instrument selectedInstrument = ProfileManager.CurrentInstrument;

        // Set Text
        LabelInstrument.GetComponent<Text>().text = "What kind of " + selectedInstrument.DisplayString().ToLower() + " are you using right now?";

        // Show bullet menu configurations
        if (menuType == InputTroubleshootMenuType.InputTroubleshoot && selectedInstrument == Instrument.Piano)
        {
            MidiButton.SetActive(true);
        }
        else
        {
            MidiButton.SetActive(false);
        }
    }
}
