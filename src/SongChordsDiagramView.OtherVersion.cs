/*
 * Builds a chord-box diagram for the current stringed instrument from pooled fret lines,
 * fret-number labels, strings and finger notes, and plays a synthesized note when a string reports
 * being played. ShowChord and ShowEmpty first return every pooled object through CleanupDiagram.
 * SetupDiagram then lays out frets, labels and strings, and ShowChord places the notes and sets
 * each string's state from the chord. Played strings arrive through the static
 * StringController.OnStringPlayed event while this component is enabled. PlayMidiNote turns each
 * one into a pitch from the open-string notes given to SetStringMidiNotes. Awake must run before
 * the show methods can build anything.
 */
using System;
using System.Collections.Generic;
using Analysis;
using Core;
using DSP;
using EvaluationUtilities;
using Fretboard;
using static MidiUtilities;
using UnityEngine;
using UnityEngine.UI;

public class SongChordsDiagramView : MonoBehaviour
{
    [SerializeField] private StringController stringPrefab;
    [SerializeField] private GameObject fretPrefab;
    [SerializeField] private NoteController notePrefab;
    [SerializeField] private ChordDiagramLabel fretNumberPrefab;
    [SerializeField] private GameObject lastFret;
    [SerializeField] private GameObject nutLeft;
    [SerializeField] private GameObject nutRight;
    [SerializeField] private Text chordText;

    private MemoryPool<StringController> stringPool;
    private MemoryPool<GameObject> fretPool;
    private MemoryPool<NoteController> notePool;
    private MemoryPool<ChordDiagramLabel> fretNumberPool;
    private List<StringController> stringList;
    private List<GameObject> fretList;
    private List<NoteController> noteList;
    private List<ChordDiagramLabel> fretNumberList;

    /// <summary>
    /// Zero-based fret index of the first column. Labels show this plus one, and it is added to
    /// every played pitch.
    /// </summary>
    private int firstFret;
    private int numberOfFrets;

    private ISynth stringedSynth;
    private int[] midiNotes;
    private Instrument instrument;

    private void OnEnable()
    {
        // OnStringPlayed is static, so every enabled view hears strings played in any diagram.
        // Unsubscribing in OnDisable keeps inactive views silent.
        StringController.OnStringPlayed += PlayMidiNote;
    }

    private void OnDisable()
    {
        StringController.OnStringPlayed -= PlayMidiNote;
    }

    private void Awake()
    {
        stringList = new List<StringController>();
        fretList = new List<GameObject>();
        noteList = new List<NoteController>();
        fretNumberList = new List<ChordDiagramLabel>();

        stringPool = new MemoryPool<StringController>(CreateString);
        fretPool = new MemoryPool<GameObject>(CreateFret);
        notePool = new MemoryPool<NoteController>(CreateNote);
        fretNumberPool = new MemoryPool<ChordDiagramLabel>(CreateFretNumber);
    }

    /// <summary>
    /// Releases the synth, which PlayMidiNote creates lazily.
    /// </summary>
    private void OnDestroy() => Disposable.SafeDispose(ref stringedSynth);

    private StringController CreateString()
    {
        // Clones are made beside the prefab under its parent, which is why InitializeDiagram hides
        // the prefabs themselves.
        return stringPrefab.transform.parent.InstantiateAndPrepare(stringPrefab);
    }

    private GameObject CreateFret()
    {
        return fretPrefab.transform.parent.InstantiateGameObject(fretPrefab);
    }

    private NoteController CreateNote()
    {
        return notePrefab.transform.parent.InstantiateAndPrepare(notePrefab);
    }

    private ChordDiagramLabel CreateFretNumber()
    {
        return fretNumberPrefab.transform.parent.InstantiateAndPrepare(fretNumberPrefab);
    }

    private void PlayMidiNote(int stringIndex, int offset)
    {
        // The synth is built once, on the first played string, for the instrument that is current
        // at that moment. Later instrument changes do not replace it, and any other instrument
        // value leaves it null, so nothing plays.
        if (stringedSynth == null)
        {
            switch (ProfileManager.CurrentInstrument)
            {
                case Instrument.Guitar:
                {
                    stringedSynth = SynthFactory.SynthForInstrument(MidiInstrument.Guitar, 6);
                    break;
                }
                case Instrument.Bass:
                {
                    stringedSynth = SynthFactory.SynthForInstrument(MidiInstrument.ElectricBass, 4);
                    break;
                }
                case Instrument.Ukulele:
                {
                    stringedSynth = SynthFactory.SynthForInstrument(MidiInstrument.Ukulele, 4);
                    break;
                }
            }
        }

        if (stringedSynth != null && midiNotes != null)
        {
            // Pitch is the open-string note plus the column offset plus the first shown fret, held
            // for half a second. For example, open note 40, offset 2 and firstFret 2 give 44.
            // Until SetStringMidiNotes runs, nothing sounds.
            stringedSynth.PlayMidiNote(midiNotes[stringIndex] + offset + firstFret, TimeSpan.Zero,
                TimeSpan.FromSeconds(0.5), 1.0f);
        }
    }

    public void InitializeDiagram(Instrument inst)
    {
        instrument = inst;
        notePrefab.gameObject.SetActive(false);
        fretPrefab.gameObject.SetActive(false);
        stringPrefab.gameObject.SetActive(false);
        fretNumberPrefab.gameObject.SetActive(false);
    }

    public void ShowChord(Chord sharedChord, sbyte[] midiNotes = null)
    {
        CleanupDiagram();

        if (stringList == null)
        {
            return;
        }

        // A view that was never initialized takes the profile's instrument, which decides how many
        // strings SetupDiagram creates.
        if (instrument == Instrument.None)
        {
            InitializeDiagram(ProfileManager.CurrentInstrument);
        }

        int neededFretsToShow = CountNeededFretsForShowingChord(sharedChord);
        int? smallestFret = Frets.SmallestDefinedFret(sharedChord);
        int firstFretToShow = 0;

        if (chordText != null)
        {
            chordText.text = sharedChord.ChordName;
        }

        // Starting one fret below the lowest pressed fret puts that fret in the first column.
        // Lowest fret 3 gives firstFretToShow 2, so labels start at 3 and fret 3 lands in column 3
        // - 2 - 1 = 0. With no fret above 0, the diagram starts at the nut.
        if (smallestFret != null && smallestFret > 0)
        {
            firstFretToShow = smallestFret.Value - 1;
        }

        SetupDiagram(neededFretsToShow, firstFretToShow);

        // Chord entries beyond the created strings, and strings beyond the chord, are skipped.
        for (int i = 0; i < Mathf.Min(sharedChord.Frets.Length, stringList.Count); i++)
        {
            if (sharedChord.Frets[i] > 0)
            {
                int finger = 0;

                // The finger number is shifted down here and back up in the call. AddNote
                // therefore gets Fingers[i] unchanged, or 1 when the chord has no fingering; a 0
                // in the data gives a white dot.
                if (sharedChord.Fingers.Length > 0)
                {
                    finger = sharedChord.Fingers[i] - 1;
                }

                AddNote(i, sharedChord.Frets[i] - firstFretToShow - 1, finger + 1,
                    NoteController.NoteMode.Unplayable);
                stringList[i].SetStringState(StringController.StringState.Pressed);
            }
            else if (!FretsAndActions.StringHasPitch(sharedChord.Frets[i], sharedChord.Actions[i]))
            {
                // Reached only for frets of 0 or below. Strings that StringHasPitch says sound no
                // pitch become Unplayed, and open pitched strings become Played.
                stringList[i].SetStringState(StringController.StringState.Unplayed);
            }
            else if (sharedChord.Frets[i] == 0)
            {
                stringList[i].SetStringState(StringController.StringState.Played);
            }
        }

        // Without midiNotes, the open-string notes set earlier stay in use.
        if (midiNotes != null)
        {
            SetStringMidiNotes(midiNotes);
        }
    }

    public void ShowEmpty(int frets, int firstFretToShow)
    {
        CleanupDiagram();

        SetupDiagram(frets, firstFretToShow);

        if (stringList == null)
        {
            return;
        }

        // Every string becomes Unplayable, so StringAnimator ignores pointer events on all of
        // them.
        for (int i = 0; i < stringList.Count; i++)
        {
            stringList[i].SetStringState(StringController.StringState.Unplayable);
        }
    }

    /// <summary>
    /// Needs all four lists empty, as CleanupDiagram leaves them, because each loop indexes the
    /// element it just appended, counting from 0. A width of neededFrets columns gets neededFrets -
    /// 1 pooled fret lines, with lastFret closing the box, and one label per column.
    /// </summary>
    private void SetupDiagram(int neededFrets = 5, int firstFretToShow = 1)
    {
        numberOfFrets = neededFrets;

        if (fretList == null)
        {
            return;
        }

        if (fretNumberList == null)
        {
            return;
        }

        if (stringList == null)
        {
            return;
        }

        for (int i = 0; i < numberOfFrets - 1; i++)
        {
            fretList.Add(fretPool.Get());
            fretList[i].SetActive(true);

            // Right-handed layouts append in order; left-handed layouts prepend, which reverses
            // the visual order of frets and labels.
            if (!DisplaySettings.LeftHandedMode.Value)
            {
                fretList[i].transform.SetAsLastSibling();
            }
            else
            {
                fretList[i].transform.SetAsFirstSibling();
            }
        }

        if (lastFret != null)
        {
            // Moved after the pooled frets so it stays the final sibling in either handedness.
            lastFret.transform.SetAsLastSibling();
        }

        for (int i = 0; i < numberOfFrets; i++)
        {
            fretNumberList.Add(fretNumberPool.Get());
            fretNumberList[i].gameObject.SetActive(true);

            if (!DisplaySettings.LeftHandedMode.Value)
            {
                fretNumberList[i].transform.SetAsLastSibling();
            }
            else
            {
                fretNumberList[i].transform.SetAsFirstSibling();
            }
        }

        // The string count comes from the instrument, and string order follows MirroredMode rather
        // than left-handed mode.
        for (int i = 0; i < instrument.GetStringCount(); i++)
        {
            stringList.Add(stringPool.Get());
            stringList[i].gameObject.SetActive(true);

            if (!DisplaySettings.MirroredMode)
            {
                stringList[i].transform.SetAsLastSibling();
            }
            else
            {
                stringList[i].transform.SetAsFirstSibling();
            }
        }

        // This SetupNut call runs before SetFretNumbers updates firstFret, so SetFretNumbers sets
        // the nut again with the new value.
        SetupNut();
        SetFretNumbers(firstFretToShow);
        SetStrings();
    }

    private void SetStrings()
    {
        // The thickness array is indexed by string number and must have at least as many entries
        // as strings created.
        float[] stringSize = InstrumentEx.GetStringThickness(instrument);

        for (int i = 0; i < stringList.Count; i++)
        {
            stringList[i].InitializeString(stringSize[i], numberOfFrets, i);
        }
    }

    private void SetFretNumbers(int firstFretNumber)
    {
        firstFret = firstFretNumber;
        int currentFret = firstFretNumber;
        if (fretNumberList == null)
        {
            return;
        }
        for (int i = 0; i < fretNumberList.Count; ++i)
        {
            fretNumberList[i].LabelText = (currentFret + 1).ToString();
            fretNumberList[i].gameObject.SetActive(true);
            ++currentFret;
        }

        SetupNut();
    }

    private void SetupNut()
    {
        // The nut appears only when the diagram starts at fret 0, on the side that matches
        // handedness.
        nutLeft.SetActive(!DisplaySettings.LeftHandedMode.Value && firstFret == 0);
        nutRight.SetActive(DisplaySettings.LeftHandedMode.Value && firstFret == 0);
    }

    /// <summary>
    /// A null list means Awake has not run, and nothing is returned to the pools.
    /// </summary>
    private void CleanupDiagram()
    {
        if (noteList == null)
        {
            return;
        }
        if (fretList == null)
        {
            return;
        }
        if (fretNumberList == null)
        {
            return;
        }
        if (stringList == null)
        {
            return;
        }

        foreach (var note in noteList)
        {
            // Each note is reparented to this view before pooling, so a reused note does not keep
            // whatever parent it had while shown.
            note.transform.SetParent(transform);
            note.gameObject.SetActive(false);

            notePool.Return(note);
        }

        noteList.Clear();

        foreach (var fret in fretList)
        {
            fret.gameObject.SetActive(false);

            fretPool.Return(fret);
        }

        fretList.Clear();

        foreach (var fretNumber in fretNumberList)
        {
            fretNumber.gameObject.SetActive(false);

            fretNumberPool.Return(fretNumber);
        }

        fretNumberList.Clear();

        foreach (var str in stringList)
        {
            str.DestroyString();
            str.gameObject.SetActive(false);

            stringPool.Return(str);
        }

        stringList.Clear();
    }

    public void AddNote(int stringNum, int fretNum, int finger, NoteController.NoteMode mode)
    {
        // Notes past the last column or the last string are dropped without notice. A negative
        // fret index sets the string's marker instead of creating a dot.
        if (fretNum >= numberOfFrets || stringNum >= stringList.Count)
        {
            return;
        }
        
        if (fretNum >= 0)
        {
            NoteController note = notePool.Get();
            note.gameObject.SetActive(true);

            if (finger == 0)
            {
                note.Initialize(Color.white, mode, stringList[stringNum]);
            }
            else
            {
                note.Initialize(FingerUtilities.GetFingerColor((sbyte) finger), mode, stringList[stringNum]);
            }

            noteList.Add(note);
            stringList[stringNum].AddNote(fretNum, note);
        }
        else
        {
            stringList[stringNum].SetStringMarker(true);
        }

        // Any string that gets a note or a marker becomes Pressed, unless it was made Unplayable.
        if (stringList[stringNum].State != StringController.StringState.Unplayable)
        {
            stringList[stringNum].SetStringState(StringController.StringState.Pressed);
        }
    }

    public void SetStringTuningAccordingToExercise()
    {
        SetStringMidiNotes(LanleTor.ExerciseManager.GetCurrentExercise().GetWelEvaluator().GetOpenStringMidiNotes());
    }
    public void SetStringMidiNotes(sbyte[] midiNotes)
    {
        // Widens the signed bytes into a new int array, so later changes to the caller's array do
        // not affect playback.
        this.midiNotes = new int[midiNotes.Length];
        Array.Copy(midiNotes, this.midiNotes, midiNotes.Length);
    }

    /// <summary>
    /// Example: frets {-1, 3, 5, 5, 4, 3} give lowest 3 and highest 5, so the start is 2 and the
    /// width is 5 - 2 + 1 = 4, raised to the minimum of 5. If every fret is negative, lowest stays
    /// 100 and highest 0, giving -98, which also becomes 5.
    /// </summary>
    public static int CountNeededFretsForShowingChord(IFrets chord)
    {
        int smallestFret = 100;
        int largestFret = 0;

        for (int i = 0, n = chord.Length; i < n; i++)
        {
            int fret = chord[i];

            // Negative frets are ignored, but open strings (0) pull the start down to the nut.
            if (fret < 0)
            {
                continue;
            }

            if (fret < smallestFret)
            {
                smallestFret = fret;
            }

            if (fret > largestFret)
            {
                largestFret = fret;
            }
        }

        int firstFretToShow = smallestFret - 1;

        if (firstFretToShow < 0)
        {
            firstFretToShow = 0;
        }

        int neededFretsToShow = largestFret - firstFretToShow + 1;

        if (neededFretsToShow < 5)
        {
            neededFretsToShow = 5;
        }

        return neededFretsToShow;
    }
}
