using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One button per string. Every instance receives every broadcast, and each handler ignores calls
/// whose string number is not this button's id.
/// </summary>
public class StringButton : MonoBehaviour
{
  #region Consts

    
  private const int TEXT_PLAY_MODE_FONTSIZE = 170;
  private const int TEXT_TUNING_MODE_FONTSIZE = 130;
  #endregion

  #region SerializeField

  public GameObject backgroundEmpty;
  public GameObject backgroundFull;
  private Image imageEmpty;
  private Image imageFull;

  public Text letterText;

  public GameObject arrowGO;
  public Image arrowBackground;
  public Text arrowText;

  public GameObject pegInactive;
  public GameObject pegActive;

  public Animation buttonAnimation;

  public GameObject tunedMarkGO;

  public GameObject stringHighlight;
  public GameObject stringRedHighlight;
    
  #endregion

  /// <summary>
  /// This delegate hides System.Action&lt;T&gt; inside this class; OnPressed uses it.
  /// </summary>
  public delegate void Action<T>(T event_data);

  public static event Action<int> OnPressed;

  #region Variables

  private int id = -1;
  /// <summary>
  /// Stays 0 until Change runs, so a press before that plays MIDI note 0.
  /// </summary>
  private int midiNumber;
  private bool alreadyTuned = false;
  private ISynth synth;

  /// <summary>
  /// A flag that prevents red string voiceover to be played multiple times on one exercise.
  /// </summary>
  private static bool redStringVoiceoverPlayed = false;

  #endregion

    

  #region Unity events

  void Awake()
  {
    if (synth == null)
    {
      MidiUtilities.MidiInstrument midiInstr;
      switch (ProfileManager.CurrentInstrument)
      {
        case Instrument.AcousticGuitar:
          midiInstr = MidiUtilities.MidiInstrument.GUITAR_ACOUSTIC;
          break;
        case Instrument.Piano:
          midiInstr = MidiUtilities.MidiInstrument.GRAND_PIANO;
          break;
        case Instrument.Bass:
          midiInstr = MidiUtilities.MidiInstrument.ACOUSTIC_BASS;
          break;
        default:
          midiInstr = MidiUtilities.MidiInstrument.GUITAR_ACOUSTIC;
          break;
      }
      // The instrument is read once here; a later instrument change does not affect this button.
      synth = SynthFactory.SynthForInstrument(midiInstr, 2);
    }
    
    // The object name must be an integer or int.Parse throws. With 6 strings, the object named "5"
    // gets id 0 and "0" gets id 5.
    id = int.Parse(transform.name);    						// Get the number from the name of the gameobject.
    id = TuningsAndInstruments.howManyStrings - 1 - id; 		// Set right id (low e is the first string).
	
    // Register events.
    TuningsAndInstruments.OnDisableString += Disable;
    TuningsAndInstruments.OnEnableString += Enable;
    TuningsAndInstruments.OnChangeString += Change;
    TunerHistory.OnRedStringHighlight += RedString;
    TuningsAndInstruments.OnTunedString += Tuned;
    TunerHistory.OnTunedString += Tuned;
    OnPressed += DisableForced;
    Tuner_ButtonScript.OnPressed_AutoButton += AutoButtonPressed;
    TuningsAndInstruments.OnChangeHand += ChangeHand;
    TunedMarkScript.OnEnd += TunedAnimation;
    TuningTutorial.OnStringButtonShowToggled += Show;

    // Set GameObjects to correct states.
    backgroundFull.SetActive(false);
    pegActive.SetActive(false);
    arrowGO.SetActive(false);
    stringRedHighlight.SetActive(false);
    
    // Cached here because Enable and Disable use them.
    imageEmpty = backgroundEmpty.GetComponent<Image>();
    imageFull = backgroundFull.GetComponent<Image>();
  }

  void OnDestroy()
  {
    TuningsAndInstruments.OnDisableString -= Disable;
    TuningsAndInstruments.OnEnableString -= Enable;
    TuningsAndInstruments.OnChangeString -= Change;
    TunerHistory.OnRedStringHighlight -= RedString;
    TuningsAndInstruments.OnTunedString -= Tuned;
    TunerHistory.OnTunedString -= Tuned;
    OnPressed -= DisableForced;
    Tuner_ButtonScript.OnPressed_AutoButton -= AutoButtonPressed;
    TuningsAndInstruments.OnChangeHand -= ChangeHand;
    TunedMarkScript.OnEnd -= TunedAnimation;
    TuningTutorial.OnStringButtonShowToggled -= Show;

    Disposable.SafeDispose(ref synth);
  }

  #endregion

  #region Methods

    /// <summary>
    /// Broadcasting first lets DisableForced switch off every other button; this button then plays
    /// its note and enables itself.
    /// </summary>
    public void Pressed()
    {
        if (OnPressed != null)
        {
            OnPressed(id);
        }

    if (synth != null)
    {
      // The note starts immediately and lasts 0.75 s.
      synth.PlayMidiNote(midiNumber, TimeSpan.Zero, TimeSpan.FromSeconds(0.75), 1f);
    }

    Enable(id);
    }

  /// <summary>
  /// Change the arrow indicator and the text.
  /// </summary>
  /// <param name="rightHand">Right handed.</param>
  void ChangeHand(bool rightHand)
  {
    if (rightHand)
    {
      arrowGO.transform.localEulerAngles = new Vector3(0, 0, 0);
      letterText.transform.parent.localEulerAngles = new Vector3(0, 0, 0);
    }
    else
    {
      arrowGO.transform.localEulerAngles = new Vector3(0, 180, 0);
      letterText.transform.parent.localEulerAngles = new Vector3(0, 180, 0);
    }
  }

  /// <summary>
  /// Button callback.
  /// </summary>
  void AutoButtonPressed()
  {
    if (!SingletonBehaviour<TuningsAndInstruments>.Instance.autoMode)  // Not in auto mode.
    {
      // Only the lowest string is enabled, others disabled.
      if (id != 0)
      {
        Disable(id);
      }
      else
      {
        Enable(id);
      }
    }
    else  // Auto mode is active.
    { // All strings are disabled.
      Disable(id);
    }
  }

  /// <summary>
  /// When tuned, this function is called.
  /// </summary>
  /// <param name="stringNum">String number.</param>
  /// <param name="state">If tuned, true, otherwise false.</param>
  void Tuned(int stringNum, bool state)
  {
    if (id != stringNum)
    {
      return;
    }

    // A false state clears the flag but does not hide the tuned mark.
    alreadyTuned = state;
    if (alreadyTuned)
    {
      tunedMarkGO.SetActive(true);
    }
  }

  /// <summary>
  /// This happens after a when a new string becomes tuned and milliseconds have
  /// passed to let the tuned mark to move.
  /// </summary>
  /// <param name="stringNum">String number.</param>
  void TunedAnimation(int stringNum)
  {
    if (id != stringNum)
    {
      return;
    }

    // After the mark lands, the button stays highlighted only if it is the pressed or the active
    // note.
    if (SingletonBehaviour<TunerHistory>.Instance.notePressed == id ||
        SingletonBehaviour<TunerHistory>.Instance.activeNote == id)
    {
      Enable(id);
    }
    else
    {
      Disable(id);
    }
    buttonAnimation.Play();
  }

  /// <summary>
  /// Toggle element from tuning tutorial for blinking the right string
  /// </summary>
  /// <param name="buttonId">The string</param>
  /// <param name="enabled">Whether to show the setting active status</param>
  void Show(int buttonId, bool enabled)
  {
    // Deactivating the object keeps its event subscriptions, which last until OnDestroy.
    if (id == buttonId)
      gameObject.SetActive(enabled);
  }

  /// <summary>
  /// Forces the string to disable.
  /// </summary>
  /// <param name="stringNum">String number.</param>
  void DisableForced(int stringNum)
  {
    // Disables every button except the one whose id was pressed.
    if (id != stringNum)
    {
      Disable(id);      
    }
  }

  /// <summary>
  /// Disable the string.
  /// </summary>
  /// <param name="stringNum">String number.</param>
  public void Disable(int stringNum)
  {
    if (id != stringNum)
    {
      return;
    }

    // Disabled look: smaller text, grey 0.4 tint and normal scale; a tuned string keeps the full
    // background.
    letterText.fontSize = TEXT_TUNING_MODE_FONTSIZE;
    if (alreadyTuned)
    {
      backgroundFull.SetActive(true);
      backgroundEmpty.SetActive(false);

      letterText.color = Color.white;
      imageFull.color = new Color(0.4f, 0.4f, 0.4f, 1f);
      transform.localScale = Vector3.one;
    }
    else
    {
      backgroundEmpty.SetActive(true);
      backgroundFull.SetActive(false);

      letterText.color = Color.white;
      imageEmpty.color = new Color(0.4f, 0.4f, 0.4f, 1f);
      transform.localScale = Vector3.one;
    }

    arrowGO.SetActive(false);
    stringHighlight.SetActive(false);

    pegInactive.SetActive(true);
    pegActive.SetActive(false);
  }

  /// <summary>
  /// Enable the string.
  /// </summary>
  /// <param name="stringNum">String number.</param>
  public void Enable(int stringNum)
  {
    if (id != stringNum)
    {
      return;
    }

    // Enabled look: larger text and 1.2 scale, green (0.5, 0.78, 0) when tuned.
    letterText.fontSize = TEXT_PLAY_MODE_FONTSIZE;
    if (alreadyTuned)
    {
      backgroundFull.SetActive(true);
      backgroundEmpty.SetActive(false);

      letterText.color = Color.black;
      imageFull.color = new Color(0.5f, 0.78f, 0, 1);
      transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

      arrowBackground.color = new Color(0.5f, 0.78f, 0, 1);
      arrowText.color = Color.black;
    }
    else
    {
      backgroundEmpty.SetActive(true);
      backgroundFull.SetActive(false);

      letterText.color = Color.white;
      imageEmpty.color = Color.white;
      transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

      arrowBackground.color = Color.black;
      arrowText.color = new Color(0.5f, 0.78f, 0, 1);
    }

    // If tutorial is on, the string button's arrow shouldn't show.
    if (MenuPage<TuningTutorialMenuPage>.Instance == null)
    {
      arrowGO.SetActive(true);
    }

    stringHighlight.SetActive(true);

    pegInactive.SetActive(false);
    pegActive.SetActive(true);
    // Lets the red-string voice-over play again on a later RedString call.
    redStringVoiceoverPlayed = false;
  }

  /// <summary>
  /// Change the string button's note.
  /// </summary>
  /// <param name="stringNum">String number.</param>
  /// <param name="noteName">Note name.</param>
  /// <param name="midinote">Midinote.</param>
  public void Change(int stringNum, string noteName, int midinote)
  {
    if (id != stringNum)
    {
      return;
    }
    // Only stores the note; it plays on the next press.
    midiNumber = midinote;
    letterText.text = noteName;
    arrowText.text = noteName;
  }

  /// <summary>
  /// Hightlight a red string when it is going to be tuned. 
  /// </summary>
  /// <param name="stringNum">String number.</param>
  /// <param name="state">State.</param>
  public void RedString(int stringNum, bool state)
  {
    if (id != stringNum)
    {
      return;
    }

    pegActive.SetActive(state);
    pegInactive.SetActive(!state);

    if (state)
    {
      pegActive.GetComponent<Image>().color = Color.red;
    }
    else
    {
      pegActive.GetComponent<Image>().color = new Color(0.5f, 0.78f, 0, 1);
    }

    stringRedHighlight.SetActive(state);

    // Avoid playing prompts on top of another voice-over
    if (!VoiceOverPlayer.IsAnyPlaying() && !redStringVoiceoverPlayed)
    {
      VoiceOverPlayer.Play(VoiceoverType.NewbieRightString, null);
      redStringVoiceoverPlayed = true;
    }
  }

  #endregion
}
