/*
 * Represents one string of the diagram. It sizes the string image and holds one empty locator per
 * fret column for note dots to be parented under. It shows the open or muted marker on the side
 * chosen by hand mode and tracks the StringStates value that StringAnimator reads. The static
 * OnStringPlayed event carries the string index and pressed-fret offset from taps to listeners.
 * InitializeString and DestroyString bracket each pooled use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StringController : MonoBehaviour
{
	public delegate void StringPlayedHandler(int stringIndex, int midiNoteOffset);
	public static event StringPlayedHandler OnStringPlayed;
	
	[SerializeField]
	Image stringImage;
	
	[SerializeField]
	Text leftMarkerLabel;
	
	[SerializeField]
	public Text rightMarkerLabel;
	
	[SerializeField]
	GameObject noteContainer;
	
	public StringAnimator StringUI;
	
	public int MidiNoteIndex { get; set; }
	public int MidiNoteOffset { get; set; }
	
	float baseThickness;
	float thicknessMultiplier;
	
	public StringStates State;
	
	List<GameObject> fretList = new List<GameObject>();
	
	public static void NotifyStringPlayed(int stringIndex, int midiNoteOffset)
	{
		// With no subscribers, a tap makes no sound.
		if (OnStringPlayed != null)
		{
			OnStringPlayed (stringIndex, midiNoteOffset);
		}
	}
	
	void Awake()
	{
		if (stringImage != null)
		{
			// The prefab height is captured once, so multipliers scale from it instead of
			// compounding.
			baseThickness = stringImage.rectTransform.GetHeight();
		}
	}
	
	GameObject CreateFret()
	{
		GameObject newFret = new GameObject("FretLocator");
		newFret.AddComponent<RectTransform>();
		
		InstantiateExtensions.PrepareInstance(newFret, noteContainer.transform, true);
		
		return newFret;
	}
	
	public void InitializeString(float thicknessMutliplier, int NumberOfFrets, int MidiNoteIndex)
	{
		// One locator per fret column; AddNote indexes this list by column.
		for (int i = 0; i < NumberOfFrets; i ++)
		{
			fretList.Add(CreateFret());
		}
		
		SetStringThickness(thicknessMutliplier);
		
		leftMarkerLabel.text = string.Empty;
		rightMarkerLabel.text = string.Empty;
		
		SetHandSetup(false);
		
		this.MidiNoteIndex = MidiNoteIndex;
		MidiNoteOffset = 0;
		
		StringUI.Initialize(this);
	}
	
	public void DestroyString()
	{
		// Resets to the base height before the string goes back to the pool.
		SetStringThickness(1);

		if (fretList == null) return;
		for (int i = 0; i < fretList.Count; i ++)
		{
			// Destroys the locators, along with any children still under them, at once, so a
			// reused string starts with none.
			DestroyImmediate(fretList[i]);
			fretList[i] = null;
		}

		fretList.Clear();
	}
	
	public void SetStringThickness(float thicknessMutliplier)
	{
		this.thicknessMultiplier = thicknessMutliplier;
		stringImage.rectTransform.SetHeight(baseThickness * this.thicknessMultiplier);
	}
	
	public void SetHandSetup(bool forceHidden = false)
	{
		leftMarkerLabel.gameObject.SetActive(!PrivarenSettings.leftHandMode && !forceHidden);
		rightMarkerLabel.gameObject.SetActive(PrivarenSettings.leftHandMode && !forceHidden);
	}
	
	public void AddNote(int fretNumber, NoteController note)
	{
		note.transform.SetParent(fretList[fretNumber].transform);
		note.transform.localPosition = Vector3.zero;
		
		// Column 0 gives offset 1; the diagram view adds firstFret to reach the real fret.
		MidiNoteOffset = fretNumber + 1;
		note.MidiNoteOffset = MidiNoteOffset;
	}
	
	public void SetStringState(StringStates newState)
	{
		State = newState;

		switch (newState)
		{
			case StringStates.Played:
				SetStringMarker(true);
				break;
			case StringStates.Unplayed:
				SetStringMarker(false);
				break;
		}
		
		// Only a pressed string keeps its offset; open strings sound at offset 0.
		if (newState != StringStates.Pressed)
		{
			MidiNoteOffset = 0;
		}
		
		// Markers are hidden for pressed and invalid strings; the other states show one, per hand
		// mode.
		bool force = newState == StringStates.Pressed || newState == StringStates.Invalid;
		SetHandSetup(force);
	}
	
	public void SetStringMarker(bool played)
	{
		// "O" marks an open string and "X" a muted one.
		leftMarkerLabel.text = played ? "O" : "X";
		rightMarkerLabel.text = played ? "O" : "X";
	}

	public enum StringStates
	{
		Invalid,
		Played,
		Unplayed,
		Pressed,
		Unplayable
	}

}
