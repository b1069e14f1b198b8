/*
 * Drives one string button on the tuner display. It picks a synth voice for the current
 * instrument, takes its string index from the object's name, and subscribes to events from
 * TuningsAndInstruments, TunerHistory, TunedMarkScript, the auto button and the tutorial. Most
 * handlers ignore events whose index is not their own. They switch the button between an enabled
 * look (larger text and scale, arrow, highlight, active peg) and a disabled look, and each look
 * changes with the tuned state. A press broadcasts OnPressed, which disables every other button,
 * then plays the string's note and enables this button.
 */
using UnityEngine;
using DSPUtilities;
using Drasaren.Synthesis;
using Utilitites;

public class StringButton : MonoBehaviour
{
	/// <summary>
	/// This delegate hides System.Action&lt;T&gt; inside the class, so the events declared here use
	/// this one-parameter type.
	/// </summary>
	public delegate void Action<T>(T id);
	/// <summary>
	/// The event is static, so one press reaches every StringButton; DisableForced on each button
	/// compares the index with its own.
	/// </summary>
	public static event Action<int> OnPressed;

	public GameObject backgroundEmpty;
	public GameObject backgroundFull;

	UnityEngine.UI.Image imageEmpty;
	UnityEngine.UI.Image imageFull;

	public UnityEngine.UI.Text letterText;

	public GameObject arrowGO;
	public UnityEngine.UI.Image arrowBackground;
	public UnityEngine.UI.Text arrowText;

	public GameObject pegInactive;
	public GameObject pegActive;

	public Animation buttonAnimation; 
	public GameObject tunedMarkGO;

    public GameObject stringHighlight;
    public GameObject stringRedHighlight;
	
	int midiNumber;
	int id = -1;
	bool alreadyTuned;
    ISynth synth;

    /// <summary>
    /// This flag is shared by all buttons. Any Enable clears it, and the red-string voiceover sets
    /// it, so the voiceover plays at most once between enables.
    /// </summary>
    private static bool redStringVoiceoverPlayed;

    void Awake()
	{
        if (synth == null)
        {
            MidiUtilities.MidiInstrument instrument;

			switch (ProfileManager.CurrentInstrument)
            {
                case Instrument.ClassicalGuitar:
                    instrument = MidiUtilities.MidiInstrument.NylonGuitar;
                    break;
				case Instrument.Ukulele:
					instrument = MidiUtilities.MidiInstrument.SynthehStrings;
					break;
				case Instrument.Bass:
					instrument = MidiUtilities.MidiInstrument.FingeredBass;
					break;
				default:
                    instrument = MidiUtilities.MidiInstrument.NylonGuitar;
                    break;
            }
            synth = SynthFactory.SynthForInstrument(instrument, 2);
        }

		// The object's name must parse as an integer, or int.Parse throws. The index is then
		// reversed: with 6 strings, an object named 0 gets id 5 and one named 5 gets id 0.
		id = int.Parse(transform.name);
		id = TuningsAndInstruments.howManyStrings - 1 - id;
		// The subscriptions are made in Awake and removed only in OnDestroy, so a button that is
		// inactive still receives these events.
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
		// The full background, active peg, arrow and red highlight start hidden until an event
		// shows them.
		backgroundFull.SetActive(false);
		pegActive.SetActive(false);
		arrowGO.SetActive(false);
        stringRedHighlight.SetActive(false);

        imageEmpty = backgroundEmpty.GetComponent<UnityEngine.UI.Image>();
		imageFull = backgroundFull.GetComponent<UnityEngine.UI.Image>();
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

	public void Pressed()
	{
		// The event is raised before Enable: DisableForced disables every other button, and then
		// this button ends up enabled.
		if (OnPressed != null)
		{
			OnPressed(id);
		}
		if (synth != null)
		{
            // This plays the note set by the last Change event; until Change is called, midiNumber
            // is 0.
            synth.PlayMidiNote(midiNumber, System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.75), 1f);
		}
		Enable(id);
	}

    void ChangeHand(bool right)
	{
		// For a left hand, the arrow and the letter's parent are mirrored by turning them 180
		// degrees around Y.
		if (right)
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

	void AutoButtonPressed()
	{
		// In auto mode every button is disabled; otherwise only string 0 is enabled.
		if (SingletonBehaviour<TuningsAndInstruments>.Instance.autoMode)
		{
			Disable(id);
		}
		else
		{
			if (id == 0)
			{
				Enable(id);
			}
			else
			{
				Disable(id);
			}
		}
	}

	void Tuned(int id, bool changed)
	{
		if (this.id != id) return;

		// The flag follows the event value, but this method only ever shows the tuned mark and
		// never hides it.
		alreadyTuned = changed;

		if (alreadyTuned)
		{
			tunedMarkGO.SetActive(true);
		}
	}

	void TunedAnimation(int id)
	{
		if (this.id != id) return;

		// When the mark animation ends, the button is enabled if it is the pressed or active note
		// and disabled otherwise, and then its animation plays.
		if (SingletonBehaviour<TunerHistory>.Instance.notePressed == this.id || SingletonBehaviour<TunerHistory>.Instance.activeNote == this.id)
		{
			Enable(this.id);
		}
		else
		{
			Disable(this.id);
		}

		buttonAnimation.Play();
	}

	void Show(int id, bool whether)
	{
		if (this.id == id)
		{
			gameObject.SetActive(whether);
		}
	}

	void DisableForced(int id)
	{
		if (this.id != id)
		{
			Disable(this.id);
		}
	}

	public void Disable(int id)
	{
		if (this.id != id) return;

		// The disabled look uses font size 130, normal scale, and grey on whichever background,
		// full or empty, matches the tuned state.
		letterText.fontSize = 130;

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

	public void Enable(int id)
	{
		if (this.id != id) return;

		// The enabled look uses font size 170 and scale 1.2. A tuned string gets a green fill with
		// black text; an untuned one gets a white outline with white text, and the arrow's colours
		// invert to match.
		letterText.fontSize = 170;

		if (alreadyTuned)
		{
			backgroundFull.SetActive(true);
			backgroundEmpty.SetActive(false);
			letterText.color = Color.black;
			imageFull.color = Colors.Green;
			transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

			arrowBackground.color = Colors.Green;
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
			arrowText.color = Colors.Green;
		}

		// The arrow stays hidden while a tuning tutorial page instance exists.
		if (MenuPage<TuningTutorialMenuPage>.Instance == null)
			arrowGO.SetActive(true);

		stringHighlight.SetActive(true);

		pegInactive.SetActive(false);
		pegActive.SetActive(true);

		// This allows the red-string voiceover to play again on the next red-string event.
		redStringVoiceoverPlayed = false;
	}

	public void Change(int id, string name, int midiNumber)
	{
		if (this.id != id) return;

		this.midiNumber = midiNumber;
		letterText.text = name;
		arrowText.text = name;
	}

	public void RedString(int id, bool redString)
	{
		if (this.id != id) return;

		// A red string shows the active peg tinted red. Clearing it shows the inactive peg and
		// resets the active peg's tint to green.
		pegActive.SetActive(redString);
		pegInactive.SetActive(!redString);

		if (redString)
		{
			pegActive.GetComponent<UnityEngine.UI.Image>().color = Colors.Red;
		}
		else
		{
			pegActive.GetComponent<UnityEngine.UI.Image>().color = Colors.Green;
        }
        stringRedHighlight.SetActive(redString);

        // The condition does not check redString, so a clearing event can also trigger the
        // voiceover when outside the newbie sequence and not yet played since the last Enable.
        if (!GameProceduresUtilities.NewbieSequenceInProgress() && !redStringVoiceoverPlayed)
        {
            GameProceduresUtilities.PlayVoiceOver(VoiceoverType.NewbieRightString, null, null);
            redStringVoiceoverPlayed = true;
        }
	}
}
