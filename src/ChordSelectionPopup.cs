using System;
using System.Collections.Generic;
using System.Linq;
using MusicXMLUtils.Structure;
using UnityEngine;
using String = System.String;

/// <summary>
/// Represents a Chord selection popup
/// </summary>
public class ChordSelectionPopup : PropertySelectionPopup
{
	// Constants
	private const float ButtonMargin = 10f;

	// Editor Variables
	[SerializeField]
	private ChordPropertyButton chordPropertyButtonPrefab;

	// Variables
	private Vector2 buttonRectSize;
	[SerializeField]
	private Transform rootNoteButtonRoot;
	[SerializeField]
	private Transform chordTypeButtonRoot;
	[SerializeField]
	private Sprite rootNoteButtonBackgroundSprite;
	[SerializeField]
	private Sprite chordTypeButtonBackgroundSprite;

	// List of buttons for selecting the root note. E.g. C#, F etc.
	private List<ChordPropertyButton> rootNoteSelectionButtons;

	// List of buttons representing chord kinds. E.g Minor, Dim, Aug etc. 
	private List<ChordPropertyButton> chordTypeSelectionButtons;

	#region Unity events

	/// <summary>
	/// Both lists must exist before SetInstrument adds to them. The prefab's sizeDelta sets the row
	/// height and column width for every button layout below.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		rootNoteSelectionButtons = new List<ChordPropertyButton>();
		chordTypeSelectionButtons = new List<ChordPropertyButton>();

		buttonRectSize = chordPropertyButtonPrefab.GetComponent<RectTransform>().sizeDelta;
	}

	#endregion

	/// <summary>
	/// Rebuilds the popup for specified instrument.
	/// </summary>
	/// <param name="instrument">Instrument.</param>
	public void SetInstrument(Instrument instrument) {
		// Each call creates a new set of buttons and appends it to the existing lists.
		switch (instrument)
		{
		case Instrument.Guitar:
			AddGuitarNoteSelectionButtons();
			break;
		case Instrument.Ukulele:
			AddUkuleleNoteSelectionButtons();
			break;
		// Bass throws rather than falling back. Any instrument not listed gets the guitar layout.
		case Instrument.Bass:
			throw new NotSupportedException("ChordSelectionPopup is not supported on bass.");

		default:
			AddGuitarNoteSelectionButtons();
			break;
		}
	}

	/// <summary>
	/// Sets the root note property
	/// </summary>
	/// <param name="rootPitch">Root pitch.</param>
	/// <param name="rootPropertyButton">Root property button.</param>
	public void SetRootNote(Pitch rootPitch, ChordPropertyButton rootPropertyButton = null)
	{
		// Only the other buttons in the group are cleared; the passed button's own state is left
		// as it is. With no button, the current selection stays untouched.
		if (rootPropertyButton != null)
		{
			foreach (ChordPropertyButton chordPropButton in rootNoteSelectionButtons)
			{
				if (chordPropButton.Equals(rootPropertyButton) == false)
				{
					chordPropButton.IsSelected = false;
				}
			}
		}

		parentTabEvent.RootPitch = rootPitch;
		// The bass note always follows the root, so changing the root resets any separate bass
		// note.
		SetBassNote(rootPitch);

		parentTabEvent.ApplyChordColors(true);
	}

	/// <summary>
	/// Sets the type of the chord.
	/// </summary>
	/// <param name="chordKind">Chord kind.</param>
	/// <param name="chordPropertyButton">Chord property button.</param>
	public void SetChordType(KindValue chordKind, ChordPropertyButton chordPropertyButton = null)
	{
		if (chordPropertyButton != null)
		{
			foreach (ChordPropertyButton chordPropButton in chordTypeSelectionButtons)
			{
				if (chordPropButton.Equals(chordPropertyButton) == false)
				{
					chordPropButton.IsSelected = false;
				}
			}
		}

		parentTabEvent.ChordType = chordKind;
	}

	/// <summary>
	/// Sets the bass note.
	/// </summary>
	/// <param name="bassNote">Bass note.</param>
	/// <param name="chordPropertyButton">Chord property button.</param>
	public void SetBassNote(Pitch bassNote, ChordPropertyButton chordPropertyButton = null)
	{
		parentTabEvent.BassPitch = bassNote;
	}

	/// <summary>
	/// Returns true if the valid properties are selected for the chord.
	/// </summary>
	/// <returns><c>true</c>, if both a root note and a chord type are selected, <c>false</c> otherwise.</returns>
	public bool IsAllPropertiesSelected()
	{
		return rootNoteSelectionButtons.Any(x => x.IsSelected == true) && chordTypeSelectionButtons.Any(x => x.IsSelected == true);
	}

	/// <summary>
	/// Sets the preselected chord.
	/// </summary>
	/// <param name="tabEvent">Tab event.</param>
	public void SetPreSelectedChord(EditorTabEvent tabEvent)
	{
		SetSelectedChord(tabEvent.RootPitch, tabEvent.ChordType);
	}

	/// <summary>
	/// Makes sure that the chord type and root note are set up to some default values, in case they happen to be null otherwise.
	/// </summary>
	public void EnsureChordProperties()
	{
		// This edits the harmony two parentTabEvent levels up, not parentTabEvent itself. All
		// three fields are written back even if none was missing.
		MusicScore.Harmony harmony = parentTabEvent.parentTabEvent.Frets.Harmony;
		Pitch rootPitch = harmony.RootPitch;
		Pitch bassPitch = harmony.BassPitch;
		KindValue chordType = harmony.ChordType;

		// Convert unknown to major
		if (chordType == KindValue.None)
		{
			chordType = KindValue.Major;
		}

		if (rootPitch == null)
		{
			rootPitch = new Pitch();
		}

		if (bassPitch == null)
		{
			bassPitch = new Pitch();
		}

		harmony.RootPitch = rootPitch;
		harmony.BassPitch = bassPitch;
		harmony.ChordType = chordType;
	}

	/// <summary>
	/// Defaults are filled in before the base handler runs, so it never sees a null root or bass or
	/// an UNKNOWN chord type.
	/// </summary>
	protected override void HandleBackgroundClick()
	{
		EnsureChordProperties();
		base.HandleBackgroundClick();
	}

	/// <summary>
	/// Gets the chord kind descriptor string. 
	/// </summary>
	/// <returns>The chord kind string.</returns>
	/// <param name="chordKind">Chord kind.</param>
	private static String GetChordKindString(KindValue chordKind)
	{
		// Only major and minor get full words here; every other kind uses the shared chord type
		// string.
		if (chordKind == KindValue.Major)
		{
			return "major";
		}

		if (chordKind == KindValue.Minor)
		{
			return "minor";
		}

		return MusicScore.Utilities.GetChordTypeString(chordKind);
	}

	/// <summary>
	/// Adds the chord root note selection button for ukulele.
	/// </summary>
	private void AddUkuleleNoteSelectionButtons()
	{
		// Natural notes
		Func<float, float> calculateY = (y) => y * buttonRectSize.y - ButtonMargin;
		// Row n sits at n * button height - margin. For a 60-unit button, row -2 gives -130.
		AddRootNoteSelectionButton(new Pitch(Step.C, octave: 4), y: calculateY(0f));
		AddRootNoteSelectionButton(new Pitch(Step.D, octave: 4), y: calculateY(-1f));
		AddRootNoteSelectionButton(new Pitch(Step.E, octave: 4), y: calculateY(-2f));
		AddRootNoteSelectionButton(new Pitch(Step.F, octave: 4), y: calculateY(-3f));
		AddRootNoteSelectionButton(new Pitch(Step.G, octave: 4), y: calculateY(-4f));
		AddRootNoteSelectionButton(new Pitch(Step.A, octave: 4), y: calculateY(-5f));
		AddRootNoteSelectionButton(new Pitch(Step.B, octave: 4), y: calculateY(-6f));

		// Sharp and flat notes
		var musicalX = buttonRectSize.x + ButtonMargin; // for next row
		// For correct # position
		Func<float, float> calculateYinG = (y) => y * buttonRectSize.y - ButtonMargin - 15f;
		// The extra 15 units place each accidental between its two naturals in the first column.
		// Row -2 is skipped because there is no accidental between E and F.
		AddRootNoteSelectionButton(new Pitch(Step.C, octave: 4, alter: 1), x : musicalX, y: calculateYinG(0f));
		AddRootNoteSelectionButton(new Pitch(Step.E, octave: 4, alter: -1), x : musicalX, y: calculateYinG(-1f));
		AddRootNoteSelectionButton(new Pitch(Step.F, octave: 4, alter: 1), x : musicalX, y:calculateYinG(-3f));
		AddRootNoteSelectionButton(new Pitch(Step.G, octave: 4, alter: 1), x : musicalX, y:calculateYinG(-4f));
		AddRootNoteSelectionButton(new Pitch(Step.B, octave: 4, alter: -1), x : musicalX, y:calculateYinG(-5f));

		AddChordKindSelectionButtons();
	}

	/// <summary>
	/// Adds the chord root note selection button for the guitar.
	/// </summary>
	private void AddGuitarNoteSelectionButtons()
	{
		// Natural notes
		Func<float, float> calculateY = (y) => y * buttonRectSize.y - ButtonMargin;
		// C and D use octave 3 while E to B use octave 2. Selection compares pitch class only, so
		// octaves matter only to code that reads RootPitch.
		AddRootNoteSelectionButton(new Pitch(Step.C, octave: 3), y: calculateY(0f));
		AddRootNoteSelectionButton(new Pitch(Step.D, octave: 3), y: calculateY(-1f));
		AddRootNoteSelectionButton(new Pitch(Step.E, octave: 2), y: calculateY(-2f));
		AddRootNoteSelectionButton(new Pitch(Step.F, octave: 2), y: calculateY(-3f));
		AddRootNoteSelectionButton(new Pitch(Step.G, octave: 2), y: calculateY(-4f));
		AddRootNoteSelectionButton(new Pitch(Step.A, octave: 2), y: calculateY(-5f));
		AddRootNoteSelectionButton(new Pitch(Step.B, octave: 2), y: calculateY(-6f));

		// Sharp and flat notes
		var musicalX = buttonRectSize.x + ButtonMargin; // for next row
		// For correct # position
		Func<float, float> calculateYinG = (y) => y * buttonRectSize.y - ButtonMargin - 15f;
		AddRootNoteSelectionButton(new Pitch(Step.C, octave: 3, alter: 1), x : musicalX, y: calculateYinG(0f));
		AddRootNoteSelectionButton(new Pitch(Step.E, octave: 3, alter: -1), x : musicalX, y: calculateYinG(-1f));
		AddRootNoteSelectionButton(new Pitch(Step.F, octave: 2, alter: 1), x : musicalX, y:calculateYinG(-3f));
		AddRootNoteSelectionButton(new Pitch(Step.G, octave: 2, alter: 1), x : musicalX, y:calculateYinG(-4f));
		AddRootNoteSelectionButton(new Pitch(Step.B, octave: 2, alter: -1), x : musicalX, y:calculateYinG(-5f));

		AddChordKindSelectionButtons();
	}

	/// <summary>
	/// Adds the chord kind selection buttons.
	/// </summary>
	private void AddChordKindSelectionButtons()
	{
		KindValue[] kindValues = {
			KindValue.Major, KindValue.Minor, KindValue.Augmented, KindValue.Diminished,
			KindValue.Dominant, KindValue.MajorSeventh, KindValue.MinorSeventh
		};

		// Each chord kind goes one button height lower, starting at -margin.
		var musicalY = 0f; // for next row

		foreach (KindValue kind in kindValues)
		{
			AddChordKindSelectionButton(GetChordKindString(kind), kind, 0f, musicalY * buttonRectSize.y - ButtonMargin);
			musicalY--;
		}
	}

	/// <summary>
	/// Sets the selected chord.
	/// </summary>
	/// <param name="rootPitch">Root pitch.</param>
	/// <param name="chordKind">Chord kind.</param>
	private void SetSelectedChord(Pitch rootPitch, KindValue chordKind)
	{
		// Set defaults
		Pitch tabRootPitch = rootPitch;
		KindValue tabChordKind = chordKind;
		// A null root resets the chord kind to major, whatever was passed in.
		if (rootPitch == null)
		{
			tabRootPitch = new Pitch();
			tabChordKind = KindValue.Major;
		}

		foreach (ChordPropertyButton chordButton in rootNoteSelectionButtons)
		{
			// Matching is by pitch class, so octave and spelling are ignored. This method only
			// sets buttons to selected and never clears others.
			if (tabRootPitch.GetPitchClassIndex() == chordButton.RootPitch.GetPitchClassIndex())
			{
				chordButton.IsSelected = true;
			}
		}

		foreach (ChordPropertyButton chordButton in chordTypeSelectionButtons)
		{
			if (tabChordKind == chordButton.ChordKind)
			{
				chordButton.IsSelected = true;
			}
		}
	}

	/// <summary>
	/// Adds the root note selection button.
	/// </summary>
	/// <param name="rootPitch">Root note to map this button to.</param>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="mnName">The musical name of the note. eg. A#</param>
	private void AddRootNoteSelectionButton(Pitch rootPitch, float x = 0f, float y = 0f, String mnName = null)
	{
		var newRootButton = Instantiate(chordPropertyButtonPrefab);
		// SetParent keeps world transform by default, so scale is reset to one afterwards.
		newRootButton.transform.SetParent(rootNoteButtonRoot);
		newRootButton.transform.localScale = Vector3.one;
		newRootButton.transform.localPosition = new Vector3(x, y);

		// An empty or null mnName falls back to the pitch's own note name.
		newRootButton.ChordButtonText = String.IsNullOrEmpty(mnName) ? rootPitch.GetNoteName(false) : mnName;
		newRootButton.ButtonType = ChordPropertyButton.PropertyType.ROOT_NOTE;
		newRootButton.RootPitch = rootPitch;

		newRootButton.SetButtonBackgroundSprite(rootNoteButtonBackgroundSprite);

		rootNoteSelectionButtons.Add(newRootButton);
	}

	/// <summary>
	/// Adds the chord kind selection button.
	/// </summary>
	/// <param name="name">Text shown on the button.</param>
	/// <param name="chordKind">Chord kind.</param>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	private void AddChordKindSelectionButton(String name, KindValue chordKind, float x = 0f, float y = 0f)
	{
		var newChordKindButton = Instantiate(chordPropertyButtonPrefab);
		newChordKindButton.transform.SetParent(chordTypeButtonRoot);
		newChordKindButton.transform.localScale = Vector3.one;
		newChordKindButton.transform.localPosition = new Vector3(x, y);

		// Chord kind labels are longer than note names, so these buttons get a fixed smaller font
		// and a 150-unit width.
		newChordKindButton.FontSize= 20;
		newChordKindButton.ButtonWidth = 150f;
		newChordKindButton.ChordButtonText = name;
		newChordKindButton.ButtonType = ChordPropertyButton.PropertyType.CHORD_TYPE;
		newChordKindButton.ChordKind = chordKind;

		newChordKindButton.SetButtonBackgroundSprite(chordTypeButtonBackgroundSprite);

		chordTypeSelectionButtons.Add(newChordKindButton);
	}
}
