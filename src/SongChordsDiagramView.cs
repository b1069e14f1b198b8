/*
 * Draws a fretboard chord diagram from pooled strings, fret lines, fret labels and finger dots,
 * and plays a synthesized note when a string reports being played. ShowChord and ShowEmpty first
 * return every pooled object through CleanupDiagram, then SetupDiagram rebuilds fret lines, labels
 * and strings for the current instrument. ShowChord then places the dots and sets each string's
 * state. InitializeDiagram must run first, because the instrument decides the string count and
 * thicknesses. SetStringMidiNotes stores the open-string pitches, and PlayMidiNote raises them by
 * the pressed fret and the first shown fret.
 */
using System;
using System.Collections.Generic;
using static MidiUtilities;
using LanleTor;
using UnityEngine;
using UnityEngine.UI;

public class SongChordsDiagramView : MonoBehaviour {

	[SerializeField]
	HorizontalLayoutGroup fretsLayoutGroup;

	[SerializeField]
	StringController stringPrefab;

	[SerializeField]
	GameObject fretPrefab;

	[SerializeField]
	NoteController notePrefab;

	[SerializeField]
	ChordDiagramLabel fretNumberPrefab;

	[SerializeField]
	GameObject leftNut;

	[SerializeField]
	GameObject rightNut;

	[SerializeField]
	Color[] fingerColors;

	Pool<StringController> stringPool;
	Pool<GameObject> fretPool;
	Pool<NoteController> notePool;
	Pool<ChordDiagramLabel> fretNumberPool;

	List<StringController> stringList;
	List<GameObject> fretList;
	List<NoteController> noteList;
	List<ChordDiagramLabel> fretNumberList;

	/// <summary>
	/// Zero-based fret at the diagram's first column; the labels show it plus one.
	/// </summary>
	int firstFret;
	int numberOfFrets;

	ISynth stringedSynth;
	/// <summary>
	/// Open-string MIDI pitches indexed by string; while this is null, PlayMidiNote stays silent.
	/// </summary>
	int[] midiNotes;
	Instrument instrument;

	#region Lifecycle

	void OnEnable()
	{
		// Static event, so the view must unsubscribe in OnDisable, or a hidden view would keep
		// receiving string taps.
		StringController.OnStringPlayed += PlayMidiNote;
	}

	void OnDisable()
	{
		StringController.OnStringPlayed -= PlayMidiNote;
	}

	void Awake()
	{
		stringList = new List<StringController>();
		fretList = new List<GameObject>();
		noteList = new List<NoteController>();
		fretNumberList = new List<ChordDiagramLabel>();

		// Pools start empty and create objects on demand through the Create methods below.
		stringPool = new Pool<StringController>(CreateString, 0, 0);
		fretPool = new Pool<GameObject>(CreateFret, 0, 0);
		notePool = new Pool<NoteController>(CreateNote, 0, 0);
		fretNumberPool = new Pool<ChordDiagramLabel>(CreateFretNumber, 0, 0);
	}

	void OnDestroy()
	{
		Disposable.SafeDispose(ref stringedSynth);
	}
	#endregion

	#region Creation
	
	StringController CreateString()
	{
		return stringPrefab.transform.parent.InstantiateAndPrepare(stringPrefab);
	}

	GameObject CreateFret()
	{
		return fretPrefab.transform.parent.InstantiateAndPrepare(fretPrefab);
	}

	NoteController CreateNote()
	{
		return notePrefab.transform.parent.InstantiateAndPrepare(notePrefab);
	}

	ChordDiagramLabel CreateFretNumber()
	{
		return fretNumberPrefab.transform.parent.InstantiateAndPrepare(fretNumberPrefab);
	}
	#endregion

	#region Midi Player

	void PlayMidiNote (int stringIndex, int midiNoteOffset)
	{
		// The synth is created on the first played string for the profile's instrument and then
		// reused; any other instrument leaves it null and nothing sounds.
		if (stringedSynth == null)
		{
			switch (ProfileManager.CurrentInstrument)
			{
				case Instrument.Bass:
					stringedSynth = SynthFactory.SynthForInstrument(MidiInstrument.AcousticBass, 4);
					break;
				case Instrument.Guitar:
					stringedSynth = SynthFactory.SynthForInstrument(MidiInstrument.AcousticGuitarSteel, 6);
					break;
				case Instrument.Ukulele:
					stringedSynth = SynthFactory.SynthForInstrument(MidiInstrument.Ukulele, 4);
					break;
			}
		}

		if (stringedSynth != null && midiNotes != null)
		{
			// Example: open pitch 40 and chord fret 4 with firstFret 2 give fret column 1, which
			// gives offset 2, so the pitch is 40 + 2 + 2 = 44. That is the open pitch plus the
			// real fret.
			stringedSynth.PlayMidiNote(midiNotes[stringIndex] + midiNoteOffset + firstFret, TimeSpan.Zero, TimeSpan.FromSeconds(0.5), 1f);
		}
	}
	#endregion

	#region Drawing Diagrams

	public void InitializeDiagram(Instrument newInstrument)
	{
		instrument = newInstrument;
		
		// Hides the templates so that only pooled copies appear in the layout.
		notePrefab.gameObject.SetActive(false);
		fretPrefab.gameObject.SetActive(false);
		stringPrefab.gameObject.SetActive(false);
		fretNumberPrefab.gameObject.SetActive(false);
	}

	public void ShowChord(IFrets chord, sbyte[] fingers, sbyte[] openStringNotes)
	{
		CleanupDiagram();
		int frets = CountNeededFretsForShowingChord(chord);
		
		sbyte? smallestFret = chord.SmallestDefinedFret();
		// This local hides the field; SetupDiagram stores it through SetFretNumbers.
		int firstFret = 0;
		// If the lowest fretted note is 3, firstFret is 2, so the diagram starts at fret 3. Open
		// or undefined chords start at the nut.
		if (smallestFret.HasValue && smallestFret > 0)
		{
			firstFret = smallestFret.Value - 1;
		}
		
		SetupDiagram(frets, firstFret);
		
		for (int i = 0; i < Mathf.Min(chord.Length, stringList.Count); i ++)
		{
			if (chord[i] > 0)
			{
				int finger = 0;
				if (fingers != null)
				{
					// Fingers are 1-based, so together with the +1 below this passes fingers[i]
					// through; without finger data, finger 1 is used.
					finger = fingers[i] - 1;
				}
				// Chord fret minus firstFret minus 1 gives the column: fret 3 with firstFret 2
				// lands in column 0.
				AddNote(i, chord[i] - firstFret - 1, finger + 1, NoteController.Mode.Unplayable);
				stringList[i].SetStringState(StringController.StringStates.Pressed);
			}
			else if (chord[i] == 0)
			{
				stringList[i].SetStringState(StringController.StringStates.Played);
			}
			else if (chord[i] < 0)
			{
				stringList[i].SetStringState(StringController.StringStates.Unplayed);
			}
		}

		SetStringMidiNotes(openStringNotes);
	}

	public void ShowEmpty (int numFrets, int firstFret)
	{
		CleanupDiagram();
		SetupDiagram(numFrets, firstFret);

		for (int i = 0; i < stringList.Count; i ++)
		{
			stringList[i].SetStringState(StringController.StringStates.Unplayable);
		}
	}

	void SetupDiagram (int frets = 5, int startFret = 1)
	{
		numberOfFrets = frets;
		// One fret line fewer than columns, because the lines sit between cells.
		for (int i = 0; i < numberOfFrets - 1; i ++)
		{
			fretList.Add(fretPool.Get());
			fretList[i].SetActive(true);
			// Moving to last sibling keeps layout order equal to acquisition order, whatever order
			// the pool returns objects in.
			fretList[i].transform.SetAsLastSibling();
		}
		
		for (int i = 0; i < numberOfFrets; i ++)
		{
			fretNumberList.Add(fretNumberPool.Get());
			fretNumberList[i].gameObject.SetActive(true);
			fretNumberList[i].transform.SetAsLastSibling();
		}
		
		for (int i = 0; i < instrument.GetStringCount(); i ++)
		{
			stringList.Add(stringPool.Get());
			stringList[i].gameObject.SetActive(true);
			stringList[i].transform.SetAsLastSibling();
		}
		
		float width = (transform as RectTransform).rect.width;
		// Spreads the fret lines evenly: a width of 500 with 5 frets gives a spacing of 100.
		fretsLayoutGroup.spacing = width / numberOfFrets;
		 
		SetupNut();
		SetFretNumbers (startFret);
		SetStrings ();
	}

	void SetStrings ()
	{
		float[] thicknessMultipliers = instrument.GetStringThickness();
		
		for (int i = 0; i < stringList.Count; i ++)
		{
			stringList[i].InitializeString(thicknessMultipliers[i], numberOfFrets, i);
		}
	}

	void SetFretNumbers (int firstFret)
	{
		this.firstFret = firstFret;
		int fretNum = firstFret;
		if (fretNumberList == null) return;
		for (int i = 0; i < fretNumberList.Count; i ++)
		{
			// Labels are 1-based: firstFret 2 yields "3", "4", and so on.
			fretNumberList[i].LabelText = (fretNum + 1) + "";
			fretNumberList[i].gameObject.SetActive(true);
			
			++fretNum;
		}

		SetupNut();
	}

	void SetupNut ()
	{
		// The nut shows only when the diagram starts at the first fret, on the side chosen by hand
		// mode.
		leftNut.SetActive(!PrivarenSettings.leftHandMode && firstFret == 0);
		rightNut.SetActive(PrivarenSettings.leftHandMode && firstFret == 0);
	}

	void CleanupDiagram ()
	{
		foreach(NoteController note in noteList)
		{
			// Notes are parented under a string's fret locators, which DestroyString destroys. So
			// notes are moved back here before the strings are cleaned up.
			note.transform.SetParent(transform);
			note.gameObject.SetActive(false);
			notePool.Return(note);
		}
		noteList.Clear();

		foreach(GameObject fret in fretList)
		{
			fret.gameObject.SetActive(false);
			fretPool.Return(fret);
		}
		fretList.Clear();

		foreach(ChordDiagramLabel label in fretNumberList)
		{
			label.gameObject.SetActive(false);
			fretNumberPool.Return(label);
		}
		fretNumberList.Clear();

		foreach(StringController stringController in stringList)
		{
			stringController.DestroyString();
			stringController.gameObject.SetActive(false);
			stringPool.Return(stringController);
		}
		stringList.Clear();
	}
	#endregion

	#region Diagram Creation

	public void AddNote(int stringIndex, int fretIndex, int fingerNumber, NoteController.Mode state)
	{
		// Out-of-range indices are ignored silently.
		if (fretIndex >= numberOfFrets || stringIndex >= stringList.Count)
		{
			return;
		}

		NoteController note = null;
		if (fretIndex >= 0)
		{
			//Music note
			note = notePool.Get();
			note.gameObject.SetActive(true);
			// Clamps into fingerColors, so finger 9 with 5 colors uses index 4.
			int fingerIndex = Mathf.Clamp(fingerNumber, 0, fingerColors.Length - 1);
			note.Initialize(fingerColors[fingerIndex], state, stringList[stringIndex]);
			noteList.Add(note);
			
			stringList[stringIndex].AddNote(fretIndex, note);
		}
		else
		{
			// A negative fret places no dot and only sets the string's marker to open.
			stringList[stringIndex].SetStringMarker(true);
		}

		if (stringList[stringIndex].State != StringController.StringStates.Unplayable)
		{
			stringList[stringIndex].SetStringState(StringController.StringStates.Pressed);
		}
	}

	#endregion

	#region Tunings

	public void SetStringTuningAccordingToExercise()
	{
		SetStringMidiNotes(LanleTor.Instance.GetExerciseSong().GetWelEvaluator().GetOpenStringMidiNotes());
	}

	public void SetStringMidiNotes(sbyte[] openStringNotes)
	{
		// Passing null throws here.
		midiNotes = new int[openStringNotes.Length];
		Array.Copy(openStringNotes, midiNotes, openStringNotes.Length);
	}
	
	#endregion

	#region Static Methods

	/// <summary>
	/// Muted strings (negative frets) are skipped. For {-1,3,5,5,4,3}: min is 3 and max is 5,
	/// padding is 2, the total is 4, and it is raised to the minimum of 5. For {1,3,5,8}: padding
	/// is 0 and the total is 9. If every string is muted, the result is 5.
	/// </summary>
	public static int CountNeededFretsForShowingChord(IFrets frets)
	{
		int min = 100;
		int max = 0;

		for (int i = 0, l = frets.Length; i < l; i ++)
		{
			int fret = frets[i];
			if (fret >= 0)
			{
				if (fret < min)
				{
					min = fret;
				}

				if (fret > max)
				{
					max = fret;
				}
			}
		}

		int padding = min - 1;
		// Open strings (min 0) would give a padding of -1, so it is clamped.
		if (padding < 0) padding = 0;
		int total = max - padding + 1;
		if (total < 5) total = 5;

		return total;
	}
	#endregion
}
