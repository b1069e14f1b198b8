/*
 * Drives the tuner's instrument display from the tuning chosen in TunerController. Start reads
 * that tuning and reverses its MIDI notes so string indices line up with the reversed frequencies,
 * names and octaves handed to MicrophoneHandler. ApplyTuning then shows or loads the instrument
 * model, groups strings that share a pitch, and sets the detection range, title and string labels.
 * Enabling, disabling, tuned state, hand flips and label changes are sent out through static
 * events rather than applied here. The string-group dictionary lets a press or a finished tune on
 * one string select or mark every string with the same note.
 */
using System.Collections.Generic;

using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TuningsAndInstruments : SingletonBehaviour<TuningsAndInstruments>
{
    /// <summary>
    /// Static, so every reader shares it; ReadTuning overwrites the default with the tuning's note
    /// count, and every per-string loop runs to it, so it must equal midi.Length before
    /// ChangeStringLetters indexes midi.
    /// </summary>
    public static int howManyStrings = 6;
    public static event EventCallback<int> OnDisableString;
    public static event EventCallback<int> OnEnableString;
    public static event EventCallback<bool> OnChangeHand;
    public static event EventCallback<int, bool> OnTunedString;
    public static event EventCallback<int, string, int> OnChangeString;
    public enum InstrumentType
    {
        None = 0,
        Guitar = 1,
        GuitarElectric = 22,
        Ukulele = 2,
        Bass4 = 3,
        Bass5 = 4,
        Bass6 = 5,
        Guitar7 = 6,
        Guitar8 = 7,
        Guitar9 = 8,
        Guitar10 = 9,
        Guitar12 = 10,
        Balalaika = 11,
        Violin = 13,
        Mandolin = 15,
        Mandola = 16,
        Banjo4 = 17,
        Banjo5 = 18,
        Cavaquinho = 21
    }
    public delegate void EventCallback<T, W, E>(T arg1, W arg2, E arg3);
    public delegate void EventCallback<T, W>(T arg1, W arg2);
    public delegate void EventCallback<T>(T arg);
    private TunerHistory tunerHistory;
    private MicrophoneHandler micHandler;
    public InstrumentType instrument { get; set; }
    public string chosenTuning;
    public bool autoMode { get; set; }
    public sbyte[] midi { get; set; }
    /** Parent of instruments which flipped based on hand choice. **/
    public Transform instrumentRoot;
    public Animation capoAnimation;
    Transform guitarTransform, guitarElectricTransform, ukuleleTransform, bass4Transform;
    /// <summary>
    /// Maps a string index to the note it shares with at least one other string; strings with a
    /// unique or zero note have no entry.
    /// </summary>
    Dictionary<int, int> dictOfSameNotes;
    /// <summary>
    /// Last shared note added by SameNoteCheckerApplyTuning; it is not reset between calls, so the
    /// Count == 0 test there decides the first group.
    /// </summary>
    int prevSameNote;

    Tuning tuning;

    private void Awake()
    {
        RegisterSingleton();
    }

    private void OnDestroy()
    {
        UnregisterSingleton();
    }

    // Use this for initialization
    void Start()
    {
        tunerHistory = TunerHistory.Instance;
        micHandler = MicrophoneHandler.Instance;

        // ReadTuning must come first, because ApplyTuning reads the midi, tuning and instrument
        // values it sets.
        ReadTuning();
        ApplyTuning();
        ChangeHand(true);
    }

    private void ReadTuning()
    {
        TunerController controller = TunerController.Instance;
        tuning = Tuning.GetTuning(controller.GetRequiredTuning(true));
        bool useCapo = controller.UserChoseToUseCapo();

        // Reversed so that index i here matches index i of the frequencies, names and octaves that
        // InstrumentsApplyTuning also reverses.
        midi = tuning.MidiNotes.Reverse().ToArray();
        chosenTuning = tuning.Name;
        howManyStrings = midi.Length;
        capoAnimation.gameObject.SetActive(useCapo);

        // Only bass and ukulele get their own model; every other tuning shows the acoustic
        // guitar.
        switch (tuning.Instrument)
        {
            case Instrument.Bass:
                instrument = InstrumentType.Bass4;
                break;
            case Instrument.Ukulele:
                instrument = InstrumentType.Ukulele;
                break;
            default:
                instrument = InstrumentType.Guitar;
                break;
        }
    }

    /** Change hand function **/
    void ChangeHand(bool left)
    {
        // true leaves instrumentRoot unrotated; false turns it 180 degrees about Y, mirroring it,
        // and subscribers receive the same flag.
        if (left)
        {
            instrumentRoot.transform.eulerAngles = new Vector3(0, 0, 0);
            // Raising an event with no subscribers would throw, so every raise in this class is
            // guarded by a null check.
            if (OnChangeHand != null)
                OnChangeHand(true);
        }
        else
        {
            instrumentRoot.transform.eulerAngles = new Vector3(0, 180, 0);
            if (OnChangeHand != null)
                OnChangeHand(false);
        }
    }

    void InstantiateInstrument()
    {
        Transform instrumentTransform = null;
        GameObject instrumentObject;
        // The guitar types have fixed prefab names; any other type loads a prefab named after the
        // enum value, e.g. Bass4 loads TunerInstruments/Bass4.
        if (instrument == InstrumentType.Guitar)
        {
            instrumentObject = Instantiate(Resources.Load("TunerInstruments/AcousticGuitar")) as GameObject;
        }
        else if (instrument == InstrumentType.GuitarElectric)
        {
            instrumentObject = Instantiate(Resources.Load("TunerInstruments/ElectricGuitar")) as GameObject;
        }
        else
        {
            instrumentObject = Instantiate(Resources.Load("TunerInstruments/" + instrument)) as GameObject;
        }


        instrumentTransform = instrumentObject.transform;
        instrumentTransform.SetParent(instrumentRoot);
        instrumentTransform.localScale = Vector3.one;
        // The cast requires the prefab root to be a RectTransform; after parenting, scale and
        // anchored position are reset so it sits at the root's origin at full size.
        RectTransform mockupImageRect = (RectTransform)instrumentTransform;
        mockupImageRect.anchoredPosition3D = Vector3.zero;

        InstrumentTrans(instrumentTransform);

    }
    /// <summary>
    /// Caches a newly created model under its type so ChangeInstrument can reuse it; only the four
    /// types that have a field are stored.
    /// </summary>
    void InstrumentTrans(Transform instrumentTransformLocal)
    {
        if (instrumentTransformLocal != null)
            switch (instrument)
            {
                case InstrumentType.Guitar:
                    guitarTransform = instrumentTransformLocal;
                    break;
                case InstrumentType.GuitarElectric:
                    guitarElectricTransform = instrumentTransformLocal;
                    break;
                case InstrumentType.Ukulele:
                    ukuleleTransform = instrumentTransformLocal;
                    break;
                case InstrumentType.Bass4:
                    bass4Transform = instrumentTransformLocal;
                    break;
                default:
                    instrumentTransformLocal = null;
                    break;
            }
    }

    /// <summary>
    /// Returns the cached model for a type; null means it has not been created yet or the type has
    /// no cache field.
    /// </summary>
    Transform InstrumentTrans(InstrumentType instrumentType)
    {
        Transform returneThis = null;

        switch (instrumentType)
        {
            case InstrumentType.Guitar:
                returneThis = guitarTransform;
                break;
            case InstrumentType.GuitarElectric:
                returneThis = guitarElectricTransform;
                break;
            case InstrumentType.Ukulele:
                returneThis = ukuleleTransform;
                break;
            case InstrumentType.Bass4:
                returneThis = bass4Transform;
                break;
            default:
                returneThis = null;
                break;
        }
        return returneThis;
    }


    void ChangeInstrument(InstrumentType instrumentType)
    {
        Transform chosenInstrumentTransform = InstrumentTrans(instrumentType);
        // Set before InstantiateInstrument, which picks the prefab from this field.
        instrument = instrumentType;
        //if it exists, activate the chosen instrument
        if (chosenInstrumentTransform != null)
        {
            chosenInstrumentTransform.gameObject.SetActive(true);
        }
        //else instantiate it
        else
        {
            InstantiateInstrument();
            chosenInstrumentTransform = InstrumentTrans(instrument);
        }

        // Every string is reset to untuned for the new model, then the hand goes back to the
        // default orientation.
        if (OnTunedString != null)
            for (int i = 0; i < howManyStrings; i++)
            {
                OnTunedString(i, false);
            }
        ChangeHand(true);
    }

    /// <summary>
    /// Once the active string is tuned, marks every other string sharing its note as tuned and
    /// announces each one; nothing happens if the active string has no group.
    /// </summary>
    public void SameStringCompletedAndAnimate()
    {
        if (dictOfSameNotes != null && dictOfSameNotes.Count > 0)
            if (dictOfSameNotes.ContainsKey(tunerHistory.activeNote))
            {
                foreach (var item in dictOfSameNotes)
                {
                    if (item.Key < howManyStrings && item.Key != tunerHistory.activeNote && item.Value == dictOfSameNotes[tunerHistory.activeNote])
                    {
                        //active all the strings
                        tunerHistory.stringsTuned[item.Key] = true;
                        if (OnTunedString != null)
                            OnTunedString(item.Key, true);
                    }
                }
            }
    }

    /** Chceck notes with same notes and apply to the dict **/
    void SameNoteCheckerApplyTuning()
    {
        // Rebuilt on each call. Each pair of equal nonzero notes adds both indices; e.g. midi
        // {60,55,60,55} gives {0:60, 2:60, 1:55, 3:55}. The ContainsKey checks stop Dictionary.Add
        // from throwing when a third string repeats a grouped note.
        if (dictOfSameNotes == null)
            dictOfSameNotes = new Dictionary<int, int>();
        else
            dictOfSameNotes.Clear();

        for (int i = 0; i < midi.Length; i++)
        {
            for (int j = midi.Length - 1; j > i; j--)
            {
                //checking if midi[j] was added already (without dict[j])
                if (midi[i] == midi[j] && midi[i] != 0 && !dictOfSameNotes.ContainsKey(j))
                {
                    // The lower index i is added only when a new note group starts, as tracked by
                    // prevSameNote, and only if it is not already present.
                    if (dictOfSameNotes.Count == 0 || prevSameNote != midi[i])
                    {
                        if (!dictOfSameNotes.ContainsKey(i))
                        {
                            prevSameNote = midi[i];
                            dictOfSameNotes.Add(i, prevSameNote);
                        }
                    }
                    dictOfSameNotes.Add(j, midi[j]);
                }
            }
        }
    }
    /// <summary>
    /// Chooses the string the microphone listens for. If the pressed string shares a note with a
    /// lower-index string, that lower one is selected instead. With {0:60, 2:60, 1:55, 3:55},
    /// pressing 2 selects 0, while pressing 0 finds no lower match and selects 0 when the loop
    /// reaches the last entry.
    /// </summary>
    public void SameNoteAutoOrManualMode(int buttonValue)
    {
        int notSameCounter;
        if (dictOfSameNotes != null && dictOfSameNotes.Count > 0)
        {
            if (dictOfSameNotes.ContainsKey(buttonValue))
            {
                notSameCounter = 0;

                foreach (var item in dictOfSameNotes)
                {
                    notSameCounter = notSameCounter + 1;

                    if (item.Key != buttonValue && item.Value == dictOfSameNotes[buttonValue]
                                        && item.Key < buttonValue)
                    {
                        micHandler.SetMode(item.Key);
                        tunerHistory.notePressed = item.Key;
                        tunerHistory.activeNote = item.Key;

                        notSameCounter = -100; //causes break-like behavior without the break
                    }
                    else if (notSameCounter >= 0 && notSameCounter == dictOfSameNotes.Count)
                    {
                        // Reached only on the final entry, and only when no lower match has driven
                        // the counter negative, so the pressed string itself is selected.
                        micHandler.SetMode(buttonValue);
                        tunerHistory.notePressed = buttonValue;
                        tunerHistory.activeNote = buttonValue;
                    }
                }
            }
            else
            {
                micHandler.SetMode(buttonValue);
                tunerHistory.notePressed = buttonValue;
                tunerHistory.activeNote = buttonValue;
            }
        }
        else
        {
            micHandler.SetMode(buttonValue);
            tunerHistory.notePressed = buttonValue;
            tunerHistory.activeNote = buttonValue;
        }
    }

    /// <summary>
    /// Disables every string, then enables the pressed one and every string sharing its note, so
    /// only that group stays lit.
    /// </summary>
    public void ActivateSameStrings(int buttonValue)
    {
        DisableAllString();

        if (dictOfSameNotes != null && dictOfSameNotes.Count > 0)
        {
            if (dictOfSameNotes.ContainsKey(buttonValue))
            {
                //active the pressed string
                ActivateString(buttonValue);
                foreach (var item in dictOfSameNotes)
                {
                    if (item.Key < howManyStrings && item.Key != buttonValue && item.Value == dictOfSameNotes[buttonValue])
                    {
                        //active all the strings
                        ActivateString(item.Key);
                    }
                }
            }
            else
            {
                ActivateString(buttonValue);
            }
        }
        else
        {
            ActivateString(buttonValue);
        }
    }

    /** Set notes frequencies to micHandler **/
    void InstrumentsApplyTuning()
    {
        micHandler.SetTuningNotes(tuning.Frequencies.Reverse().ToArray(), tuning.NoteNames.Reverse().ToArray(), tuning.NoteOctaves.Reverse().ToArray());
    }

    /** Set min and max notes and apply them to micHandler **/
    void SetMinMaxApplyTuning()
    {
        // The search starts at opposite ends of the sbyte range so the first note replaces both;
        // with an empty midi, 127 and -128 are passed unchanged.
        int lowestMidi = 127;
        int highestMidi = -128;
        foreach (var midiNote in midi)
        {
            if (midiNote < lowestMidi)
                lowestMidi = midiNote;
            if (midiNote > highestMidi)
                highestMidi = midiNote;
        }
        micHandler.SetTuningMinAndMaxNote(lowestMidi, highestMidi);
    }

    /** Update tuning title using new tuning (3) **/
    public void LanguageApplyTuning()
    {
        // The [b] token is reduced to a plain b before the whole name is upper-cased for the
        // title.
        string changeHostCharBack = chosenTuning;
        changeHostCharBack = changeHostCharBack.Replace("[b]", "b");
        tunerHistory.displayTitle.text = changeHostCharBack.ToUpper();
    }

    public void ApplyTuning()
    {
        // Order matters: the model and tuned flags are reset first, the note names reach
        // micHandler before ChangeStringLetters reads them back, and strings are disabled only
        // after ChangeInstrument.
        if (!micHandler.isTunerObjectNull())
        {
            ChangeInstrument(instrument);
            SameNoteCheckerApplyTuning();
            InstrumentsApplyTuning();
            SetMinMaxApplyTuning();
            LanguageApplyTuning();
            DisableAllString();
            ChangeStringLetters();
        }
        else
        {
            Debug.LogError("micHandler is null");
        }

    }


    public void ActivateString(int buttonValue)
    {
        if (OnEnableString != null)
            OnEnableString(buttonValue);
    }
    void DisableString(int buttonValue)
    {
        if (OnDisableString != null)
            OnDisableString(buttonValue);
    }
    public void DisableAllString()
    {
        for (int i = 0; i < howManyStrings; i++)
        {
            DisableString(i);
        }
    }

    /// <summary>
    /// Sends each string's note name from micHandler together with its MIDI value from midi, both
    /// looked up by the same index.
    /// </summary>
    void ChangeStringLetters()
    {
        if (OnChangeString != null)
        {
            for (int i = 0; i < howManyStrings; i++)
            {
                string TuningNoteName = micHandler.GetTuningNoteName(i);
                OnChangeString(i, TuningNoteName, midi[i]);
            }
        }
    }
}
