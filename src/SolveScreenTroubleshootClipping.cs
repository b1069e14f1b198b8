/*
 * Shows the clipping troubleshooting hints that fit the current instrument, the input type chosen
 * in TroubleshootClippingMenu and the platform. Start and Update keep a cached input type and call
 * UpdateCanvas only when the menu's value changes. UpdateCanvas first hides every hint through
 * CanvasInit, fills the labels, then turns on the hints for the matching case. Instruments other
 * than guitar, bass, acoustic guitar and piano, MIDI input, and platforms that are neither desktop
 * nor mobile get the labels but no hints.
 */
using UnityEngine;
using UnityEngine.UI;
using InputType = TroubleshootInstrumentType;

public class SolveScreenTroubleshootClipping : MonoBehaviour
{
    public GameObject LabelInstrument;
    public GameObject LabelInstrumentType;
    public GameObject PlayingLoud;
    public GameObject HighInput;
    public GameObject AdjustSynthVolume;
    public GameObject AdjustGuitarVolume;
    public GameObject HighInputGuitarAdapter;
    public Text adjustGuitarKnobsTextObject;
    public CanvasGroup Label;

    public TroubleshootClippingMenu clippingMenu;

    private InputType instrumentType;

    /// <summary>
    /// Built once at start, then polled every frame but rebuilt only when the input type changes.
    /// </summary>
    void Start()
    {
        instrumentType = clippingMenu.instrumentType;
        UpdateCanvas();
    }

    void Update()
    {
        // Compared with the menu every frame, so a change made in the menu shows up on the next
        // frame.
        var renew = clippingMenu.instrumentType;
        if (instrumentType != renew)
        {
            instrumentType = renew;
            UpdateCanvas();
        }
    }

    /// <summary>
    /// Resets all five hint objects so a rebuild never leaves hints from the previous input type
    /// showing.
    /// </summary>
    void CanvasInit()
    {
        PlayingLoud.SetActive(false);
        HighInput.SetActive(false);

        AdjustSynthVolume.SetActive(false);
        AdjustGuitarVolume.SetActive(false);
        HighInputGuitarAdapter.SetActive(false);

    }

    void UpdateCanvas()
    {
        CanvasInit();

        Instrument instrument = ProfileManager.CurrentInstrument;
        // For example, Instrument.AcousticGuitar becomes "acousticguitar".
        string instrumentName = instrument.ToString().ToLower();
        // A piano on MIDI input is labelled "keyboard"; everything else uses the lower-case
        // enum name.
        if (instrument == Instrument.Piano && instrumentType == InputType.MIDI)
            LabelInstrument.GetComponent<Text>().text = "keyboard";
        else
            LabelInstrument.GetComponent<Text>().text = instrumentName;

        // Shows the input type's enum name as is, for example "Electric".
        LabelInstrumentType.GetComponent<Text>().text = instrumentType.ToString();

        // The label group is switched on at every rebuild; nothing here switches it off.
        Label.gameObject.SetActive(true);

        if (instrumentType == InputType.Acoustic)
        {
            #region PC
            // On desktop, acoustic guitar-family instruments and piano get the same two hints:
            // playing too loud and high input level.
            if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
            {

                if (instrument == Instrument.Guitar ||
                    instrument == Instrument.Bass ||
                    instrument == Instrument.AcousticGuitar)
                {
                    PlayingLoud.SetActive(true);
                    HighInput.SetActive(true);
                }
                else if (instrument == Instrument.Piano)
                {
                    PlayingLoud.SetActive(true);
                    HighInput.SetActive(true);
                }
            }

            #endregion

            #region Mobile
            else if (PlatformDefines.Mobile)
            {

                // On mobile only the playing-too-loud hint is shown for acoustic input.
                if (instrument == Instrument.Guitar ||
                    instrument == Instrument.Bass ||
                    instrument == Instrument.AcousticGuitar)
                {
                    PlayingLoud.SetActive(true);
                }

                if (instrument == Instrument.Piano)
                {
                    PlayingLoud.SetActive(true);
                }


            }

            #endregion
        }

        if (instrumentType == InputType.Electric)
        {
            // Built from the unlowered enum name, e.g. "Adjust Bass volume"; for a keyboard this
            // gives "Adjust Piano volume".
            string strumentIs = "Adjust " + instrument + " volume";
            // The instrument is inserted without lowering, for example "Electric Bass".
            string reason = "The volume knob of your\n Electric " + instrument + " might be turned too loud. Turn it slighthly lower.";
            #region PC
            // Desktop electric input: the guitar family gets the guitar-volume hint, piano the
            // synth-volume hint, and both get the high-input hint.
            if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
            {

                if (instrument == Instrument.Guitar ||
                    instrument == Instrument.Bass ||
                    instrument == Instrument.AcousticGuitar)
                {
                    HighInput.SetActive(true);
                    AdjustGuitarVolume.SetActive(true);

                }

                if (instrument == Instrument.Piano)
                {
                    HighInput.SetActive(true);
                    AdjustSynthVolume.SetActive(true);
                }


            }

            #endregion

            #region Mobile
            else if (PlatformDefines.Mobile)
            {
                // Mobile electric guitar family gets the guitar-adapter hint in place of the
                // high-input one.
                if (instrument == Instrument.Guitar ||
                    instrument == Instrument.Bass ||
                    instrument == Instrument.AcousticGuitar)
                {
                    AdjustGuitarVolume.SetActive(true);
                    HighInputGuitarAdapter.SetActive(true);
                }

                if (instrument == Instrument.Piano)
                {
                    AdjustSynthVolume.SetActive(true);
                }
            }
            #endregion

            // These texts are written for every electric case, even when AdjustGuitarVolume stays
            // hidden, for example for piano.
            AdjustGuitarVolume.GetComponent<Text>().text = strumentIs;
            adjustGuitarKnobsTextObject.text = reason;
        }

    }








}
