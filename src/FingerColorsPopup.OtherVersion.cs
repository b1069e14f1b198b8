/*
 * Shows a popup explaining the finger colour coding. Opening pauses gameplay if it was running and
 * remembers that. For string instruments it shows the fretboard content, flipped for left-handed
 * and mirrored modes, turns off the NGUI camera and keyboard input, and hides the gameplay video;
 * for keyboard it shows the piano content. Closing resumes play only if opening paused it, and
 * restores camera, keyboard input and video. OnEnable recolours the piano key images when the
 * colour-blindness setting has changed since the last recolour.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class FingerColorsPopup : SimpleMenuPage<FingerColorsPopup>
{
    private KeyboardInputHandler keyboardInputHandler;
    private MainGameplayController mainGameplayController;
    private LocalSettingsManager.ColorBlindnessType prevColorBlindness;
    /// <summary>
    /// True when gameplay was already paused at opening, so Close leaves it paused.
    /// </summary>
    private bool wasPaused;


    public Text HeaderText;

    private string stringInstrumentsText = "Play notes with the matching color of the fingers.\nNumber on the note is the fret that you should press.";

    private string pianoInstrumentsText = "Play the keys with fingers of the matching color.";

    [Header("String Instruments")]
    public GameObject StringInstumentsContent;
    public GameObject rightHandedText;
    public GameObject leftHandedText;
    public RectTransform fretboardImage;

    [Header("Piano")]
    public List<Image> LeftHandKeys;
    public List<Image> RightHandKeys;
    public GameObject PianoContent;

    protected override void Open()
    {
        base.Open();

        if (mainGameplayController == null) {
            mainGameplayController = SingletonBehaviour<MainGameplayController>.Instance;
        }

        wasPaused = !mainGameplayController.IsPlaying ();
        if (!wasPaused) {
            mainGameplayController.Pause (false, true);
        }

        if (ProfileManager.CurrentInstrument != Instrument.KEYBOARD)
        {
            PianoContent.SetActive(false);
            StringInstumentsContent.SetActive(true);

            HeaderText.text = stringInstrumentsText;

            // Only the string-instrument branch turns these off, but Close turns them back on
            // whichever branch ran.
            PrivarenMenuManager.EnableNGUICamera(false);
            DisableKeyboardInput();

            if (mainGameplayController.InMainGamePlay)
            {
                mainGameplayController.ShowVideoIfPresent(false);
            }

            // A Y rotation of 180 degrees mirrors the fretboard horizontally for left-handed
            // players.
            if (LocalSettingsManager.LeftHandedMode.Value)
            {
                rightHandedText.SetActive(false);
                leftHandedText.SetActive(true);
                fretboardImage.localEulerAngles = new Vector3(0f, 180f, 0f);
            }
            else
            {
                rightHandedText.SetActive(true);
                leftHandedText.SetActive(false);
                fretboardImage.localEulerAngles = new Vector3(0f, 0f, 0f);
            }

            if (LocalSettingsManager.MirroredMode)
            {
                // Keeps the Y angle from the previous step so both flips combine; left-handed and
                // mirrored together give (180, 180, 0).
                fretboardImage.localEulerAngles = new Vector3(180f, fretboardImage.localEulerAngles.y, 0f);
            }
            else
            {
                fretboardImage.localEulerAngles = new Vector3(0f, fretboardImage.localEulerAngles.y, 0f);
            }
        }
        else
        {
            PianoContent.SetActive(true);
            StringInstumentsContent.SetActive(false);

            HeaderText.text = pianoInstrumentsText;
        }
    }

    protected override void Close()
    {
        base.Close();

        if (mainGameplayController == null) {
            mainGameplayController = SingletonBehaviour<MainGameplayController>.Instance;
        }

        if (!wasPaused) {
            mainGameplayController.Play ();
        }

        PrivarenMenuManager.EnableNGUICamera(true);

        EnableKeyboardInput();

        if (mainGameplayController.InMainGamePlay)
        {
            mainGameplayController.ShowVideoIfPresent(true);
        }
    }
    private void OnEnable()
    {
        // prevColorBlindness starts at the enum's default, so the first enable recolours only when
        // the current mode differs from that default.
        if (LocalSettingsManager.ColorBlindnessMode != prevColorBlindness &&
            ProfileManager.CurrentInstrument == Instrument.KEYBOARD)
        {
            // Uses each index as the finger number for both hands, so RightHandKeys needs at least
            // as many entries as LeftHandKeys.
            for (int i = 0; i < LeftHandKeys.Count; i++)
            {
                LeftHandKeys[i].color = Pick.GetPickTrailColor((sbyte)i);
                RightHandKeys[i].color = Pick.GetPickTrailColor((sbyte)i);
            }

            prevColorBlindness = LocalSettingsManager.ColorBlindnessMode;
        }
    }

    public void EnableKeyboardInput()
    {
        if (keyboardInputHandler == null)
        {
            // The handler is found once among the initializer singleton's children and cached; if
            // none exists, both toggles do nothing.
            keyboardInputHandler = (KeyboardInputHandler)SingletonBehaviour<PrivarenInitializer>.Instance.GetComponentInChildren(typeof(KeyboardInputHandler));
        }

        if (keyboardInputHandler != null)
        {
            keyboardInputHandler.enabled = true;
        }
    }

    public void DisableKeyboardInput()
    {
        if (keyboardInputHandler == null)
        {
            keyboardInputHandler = (KeyboardInputHandler)SingletonBehaviour<PrivarenInitializer>.Instance.GetComponentInChildren(typeof(KeyboardInputHandler));
        }

        if (keyboardInputHandler != null)
        {
            keyboardInputHandler.enabled = false;
        }
    }
}
