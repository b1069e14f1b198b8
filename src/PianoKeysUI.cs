/*
 * Builds and drives an on-screen piano keyboard held as one lazily created instance. Static calls
 * create it from a prefab, switch its canvas on or off, and destroy it. Keys are cloned from white
 * and black prototypes for each MIDI note from firstKeyMidiNote up to, but not including,
 * lastKeyMidiNote. They are kept in a list indexed by note minus firstKeyMidiNote and placed
 * horizontally in white-key widths. ShowMidiNoteRange rebuilds or keeps the keys, scales them so
 * the requested range fills the canvas width, and recenters on the middle note. Two hider images
 * fade to dim keys outside a highlighted range, and labeled range markers can be laid over the
 * keys.
 */
using DSP;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PianoKeysUI : MonoBehaviour
{
    /// <summary>
    /// Key centers within one octave, measured in white-key widths with C at 0. White keys sit on
    /// whole numbers and black keys between them, unevenly: D# at 1.6 lies nearer E than D.
    /// </summary>
    public static readonly float[] PianoKeysCenterPositionsByPitchClass = {
        0,      //White key (C)
        .4f,	//Black key (C#)
        1,	    //White key (D)	
        1.6f,	//Black key (D#)
        2,	    //White key	(E)
        3,	    //White key (F)
        3.4f,   //Black key (F#)
        4,      //White key (G)
        4.5f,   //Black key (G#)
        5,      //White key (A)
        5.6f,   //Black key (A#)
        6,      //White key (B)
    };

	public GameObject whiteKeyPrototype;
	public GameObject blackKeyPrototype;
	public GameObject labeledRangePrototype;

	public RectTransform pianoKeysRootRectTransform;
	public Image leftPianoKeysHider;
	public Image rightPianoKeysHider;

	/// <summary>
	/// Added in Start; it fades the color of both hiders, and its fade-end event deactivates them
	/// once they are faded out.
	/// </summary>
	private ColorUpdater _pianoKeysHideFader;

	/// <summary>
	/// Zero until ShowMidiNoteRange sets it, so RepositionKeys before that gives every key zero
	/// width at position zero.
	/// </summary>
	private float whiteKeyWidthInPixels;
	private float blackKeyWidthInPixels;

	/// <summary>
	/// Unity's overloaded equality makes a destroyed instance compare equal to null once
	/// destruction completes, so a later ShowPianoKeys(true) builds a fresh one.
	/// </summary>
	private static PianoKeysUI instance;
	private bool shouldBeVisible;

	/// <summary>
	/// Only a show request creates the instance, and hiding with no instance does nothing. Showing
	/// still goes through SetVisibleIfExists, so a new instance is left in its prefab canvas state
	/// while a blocking menu is up.
	/// </summary>
	public static void ShowPianoKeys(bool visible)
	{
		if(visible && instance == null)
		{
            var instanceGo = Instantiate(SingletonBehaviour<PrefabLinks>.Instance.pianoKeysUIPrefab);
            instance = instanceGo.GetComponent<PianoKeysUI>();
        }

        SetVisibleIfExists(visible);
	}

    public static void DestroyPianoKeys()
    {
        if(instance != null)
        {
            Destroy(instance.gameObject);
        }
    }

	/// <summary>
	/// Reports the canvas enabled flag, so a canvas toggled by other code is reflected too.
	/// </summary>
	public static bool IsVisible()
	{
		if(instance != null)
		{
			return instance.gameObject.GetComponent<Canvas>().enabled;
		}

		return false;
	}
	
	public void SetVisible(bool visible)
	{
		shouldBeVisible = visible;
		gameObject.GetComponent<Canvas>().enabled = shouldBeVisible;
	}

	/// <summary>
	/// Only showing is blocked by the song end menu or a mini game menu; hiding always goes
	/// through.
	/// </summary>
	public static void SetVisibleIfExists(bool visible)
	{
		if (visible)
		{
			// don't show this ui if the song end menu is visible
			if (SongEndMenuPage.Visible.Value || MiniGameMenus.IsPresentMenu) { 
				return;
			}
		}

		if (instance != null)
		{
			instance.SetVisible(visible);
		}
	}

	/// <summary>
	/// The fader must exist before its event is subscribed, and rect must be read before the root
	/// is sized, because the width comes from rect.
	/// </summary>
	void Start()
	{
		CreateKeyHideFader();
		_pianoKeysHideFader.OnFadeEnded += HandleKeysHiderFadeEnded;

		rect = gameObject.GetComponent<RectTransform>().rect;
        // Root is as wide as the canvas and 30% of its height.
        pianoKeysRootRectTransform.sizeDelta = new Vector2(GetKeyboardWidthInPixels(), rect.height * .3f);

        CreatePianoKeys();
	}

    void OnEnable()
    {
        // Runs before Start on first enable, when rect is still its default, so Start sizes the
        // root again once rect is read.
        pianoKeysRootRectTransform.sizeDelta = new Vector2(GetKeyboardWidthInPixels(), rect.height * .3f);
        RepositionKeys();
    }

	void CreateKeyHideFader()
	{
		_pianoKeysHideFader = gameObject.AddComponent<ColorUpdater>();
		_pianoKeysHideFader.colorSettables.Add(new LegacyGraphicColorSettable(leftPianoKeysHider));
		_pianoKeysHideFader.colorSettables.Add(new LegacyGraphicColorSettable(rightPianoKeysHider));
		_pianoKeysHideFader.speed = 1;
	}

	/// <summary>
	/// If either bound lies outside the built range, both bounds are replaced and the keys rebuilt,
	/// so the range can also shrink. With 32..92 built, a call with 20..60 makes it 20..60. A range
	/// already inside keeps the existing keys.
	/// </summary>
	public void ShowMidiNoteRange(int minMidiNote, int maxMidiNote)
	{
		if (minMidiNote < firstKeyMidiNote || maxMidiNote > lastKeyMidiNote)
		{
			//Adjust keys
			firstKeyMidiNote = minMidiNote;
			lastKeyMidiNote = maxMidiNote;

            CreatePianoKeys();
		}

		int keyboardMidiRange = maxMidiNote - minMidiNote;

		// A 12-semitone range such as 60..72 gives exactly 7 white keys; on a 1400px canvas that
		// is 200px per white key and 100px per black key. A range of 5 gives 2.92, rounded up to
		// 3.
		float numberOfWhiteKeys = keyboardMidiRange * (7f/12f);
		int ceiledNumberOfWhiteKeys = Mathf.Max(1, Mathf.CeilToInt(numberOfWhiteKeys));
		
		float totalKeyboardWidthInPixels = GetKeyboardWidthInPixels();

		// A zero range is counted as one white key so the width stays finite.
		float newWhiteKeyWidth =  totalKeyboardWidthInPixels / ceiledNumberOfWhiteKeys;
		SetWhiteKeyWidthInPixels(newWhiteKeyWidth);

        RepositionKeys();

		// Integer division picks the middle note: 60 and 72 center on 66.
		CenterKeyboardToMidiNote((minMidiNote + maxMidiNote)/2);
	}

	float GetKeyboardWidthInPixels()
	{
		return rect.width;
	}

	void SetWhiteKeyWidthInPixels(float value)
	{
		whiteKeyWidthInPixels = value;
		blackKeyWidthInPixels = .5f * whiteKeyWidthInPixels;
	}

	float GetKeyHorizontalCenterPositionInPixels(int midiNote)
	{
        return whiteKeyWidthInPixels * GetKeyHorizontalCenterPosition(midiNote);
	}

	static float GetKeyHorizontalCenterPosition(int midiNote)
	{
        // Integer division already floors for non-negative notes. MIDI 61 gives octave 5 and pitch
        // class 1, so its center is 0.4 + 35 = 35.4 white-key widths.
        int octave = Mathf.FloorToInt(midiNote / 12);
        int pitchClass = midiNote % 12;

        return PianoKeysCenterPositionsByPitchClass[pitchClass] + octave * 7;
	}

	/// <summary>
	/// Default range builds 60 keys, notes 32 to 91.
	/// </summary>
	private int firstKeyMidiNote = 32;
	private int lastKeyMidiNote = 32 + 60;

	List<PianoKey> pianoKeys = new List<PianoKey>();

	/// <summary>
	/// Destroys all current keys and builds one per note in ascending order, which keeps list index
	/// equal to note minus firstKeyMidiNote. Clones share the white prototype's parent and are
	/// activated explicitly, because the prototypes are deactivated afterwards.
	/// </summary>
	public void CreatePianoKeys()
	{
		//Clear existing
		for (int i = 0; i < pianoKeys.Count; i++)
		{
			Destroy(pianoKeys[i].gameObject);
		}
		pianoKeys.Clear();

		//Build new
		for (int midiNote = firstKeyMidiNote; midiNote < lastKeyMidiNote; midiNote++)
		{
			int pitchClass = midiNote % 12;
			bool createBlackKey = IsBlackKey(pitchClass);
			GameObject newKeyGo = null;

			if (createBlackKey)
			{
				newKeyGo = Instantiate(blackKeyPrototype);
			}
			else
			{
				newKeyGo = Instantiate(whiteKeyPrototype);
			}

			newKeyGo.transform.SetParent(whiteKeyPrototype.transform.parent);

			PianoKey newKey = newKeyGo.GetComponent<PianoKey>();

			newKey.SetMidiNote(midiNote);
			pianoKeys.Add(newKey);

			newKeyGo.SetActive(true);
		}

		//Disable prototypes
		whiteKeyPrototype.SetActive(false);
		blackKeyPrototype.SetActive(false);

		//Raise black keys in order to render them over the white keys
		for (int i = 0; i < pianoKeys.Count; i++)
		{
			// Moving each black key one sibling slot later puts it after the white key that
			// follows it, so it draws on top. For C, C#, D, the C# swaps with D; the preceding
			// white key is already earlier.
			bool positionForward = IsBlackKey(pianoKeys[i].MidiNote % 12);

			if (positionForward)
			{
				int siblingIndex = pianoKeys[i].KeyRect.GetSiblingIndex() + 1;
				pianoKeys[i].KeyRect.SetSiblingIndex(siblingIndex);
			}
		}
	}

	List<PianoKeyLabeledRange> labeledRanges = new List<PianoKeyLabeledRange>();

	/// <summary>
	/// Positions use the current white-key width, so this belongs after ShowMidiNoteRange. Labels
	/// accumulate until ResetRangeLabels, and their width spans from one note's center to the
	/// other's.
	/// </summary>
	public void ShowNoteRangeLabel(int rangeLeftMidiNote, int rangeRightMidiNote, string label)
	{
		GameObject rangeLabelGo = Instantiate(labeledRangePrototype);
		rangeLabelGo.transform.SetParent(labeledRangePrototype.transform.parent);
		rangeLabelGo.transform.localScale = Vector3.one;

		PianoKeyLabeledRange rangeLabel = rangeLabelGo.GetComponent<PianoKeyLabeledRange>();
		labeledRanges.Add(rangeLabel);

		rangeLabel.label.text = label;

		float leftNoteCenterPosition = GetKeyHorizontalCenterPositionInPixels(rangeLeftMidiNote);
		float rightNoteCenterPosition = GetKeyHorizontalCenterPositionInPixels(rangeRightMidiNote);

		float labelHorizontalCenter = .5f * (leftNoteCenterPosition + rightNoteCenterPosition);
		UIUtils.SetHorizontalPositionInPixels(rangeLabel.rootRect.transform, labelHorizontalCenter);

		rangeLabelGo.name = "Range label " + label;

		//Resize to actual range
		Vector2 rangeRectDiemsions = rangeLabel.rangeRect.sizeDelta;
		rangeRectDiemsions.x = rightNoteCenterPosition - leftNoteCenterPosition;
		rangeLabel.rangeRect.sizeDelta = rangeRectDiemsions;

		rangeLabelGo.SetActive(true);
	}

	public void ResetRangeLabels()
	{
		for (int i = 0; i < labeledRanges.Count; i++)
		{
			Destroy(labeledRanges[i].gameObject);
		}
		labeledRanges.Clear();
	}

	public void PositionHighlightKeyArea(int rangeLeftMidiNote, int rangeRightMidiNote)
	{
		// The left hider goes to the left edge of the left note and the right hider to the right
		// edge of the right note. With 200px white keys, note 60 centered at 7000 puts the left
		// hider at 6900.
		PositionHighlightArea(rangeLeftMidiNote, leftPianoKeysHider, false);
		PositionHighlightArea(rangeRightMidiNote, rightPianoKeysHider, true);
	}

	/// <summary>
	/// Hiders are activated before a fade to 0.8 black alpha. Fading out to 0 leaves them active
	/// until HandleKeysHiderFadeEnded turns them off.
	/// </summary>
	public void ShowHighlightArea(bool show)
	{
		bool areHidersCurrentlyActive = leftPianoKeysHider.gameObject.activeInHierarchy;

		if (!areHidersCurrentlyActive && show)
		{
			leftPianoKeysHider.gameObject.SetActive(show);
			rightPianoKeysHider.gameObject.SetActive(show);
		}

		float alpha = show ? .8f : 0;
		_pianoKeysHideFader.UpdateColors(new Color(0, 0, 0, alpha));
	}

	void HandleKeysHiderFadeEnded(object sender, System.EventArgs args)
	{
		// Alpha at or below 0.05 counts as faded out.
		bool showHiders = leftPianoKeysHider.color.a > .05f;
		if (!showHiders)
		{
			leftPianoKeysHider.gameObject.SetActive(false);
			rightPianoKeysHider.gameObject.SetActive(false);
		}
	}

	private void PositionHighlightArea(int midiNote, Image image, bool positionRight)
	{
		float imageHorizontalCenterInPixels = GetKeyHorizontalCenterPositionInPixels(midiNote);
		float keyWidthInPixels = GetKeyWidthInPixels(midiNote);

		float offset = (positionRight ? .5f : -.5f) * keyWidthInPixels;
		imageHorizontalCenterInPixels += offset;

		UIUtils.SetHorizontalPositionInPixels(image.transform, imageHorizontalCenterInPixels);
		// Moving the hider last among its siblings draws it over the keys.
		image.GetComponent<RectTransform>().SetAsLastSibling();
	}

	float GetKeyWidthInPixels(int midiNote)
	{
		// Black keys are always half a white key wide, as set in SetWhiteKeyWidthInPixels.
		bool isBlackKey = IsBlackKey(midiNote % 12);
		return isBlackKey? blackKeyWidthInPixels : whiteKeyWidthInPixels;
	}

	public void RepositionKeys()
	{
		for (int i = 0; i < pianoKeys.Count; i++)
		{
			PianoKey pianoKey = pianoKeys[i];
			pianoKey.SetKeyPixelWidth(GetKeyWidthInPixels(pianoKey.MidiNote));

			float pianoKeyHorizontalCenterPositionInPixel = GetKeyHorizontalCenterPositionInPixels(pianoKey.MidiNote);
			pianoKey.SetHorizontalPositionInPixels(pianoKeyHorizontalCenterPositionInPixel);

			pianoKey.ResetScale();
		}
	}

    public void SetKeyNaming(PianoKey.NoteNaming naming)
    {
        for(int i = 0; i < pianoKeys.Count; i++)
        {
            pianoKeys[i].SetNoteNaming(naming);
        }
    }

	private PianoKey GetPianoKeyForMidiNote(int midiNote)
	{
		// Notes outside the built keys give null, so LightUpKey, ResetKeyColor, ShowPressedKey and
		// ShowKeyHighlight ignore them.
		int pianoKeyIndex = midiNote - firstKeyMidiNote;
		if (pianoKeyIndex < 0 || pianoKeyIndex >= pianoKeys.Count)
		{
			return null;
		}

		return pianoKeys[pianoKeyIndex];
	}

	public void LightUpKey(int midiNote, Color color)
	{
		PianoKey pianoKey = GetPianoKeyForMidiNote(midiNote);

		if (pianoKey != null)
		{
			pianoKey.ShowColor(color);
		}
	}

	public void ResetKeyColor(int midiNote)
	{
		PianoKey pianoKey = GetPianoKeyForMidiNote(midiNote);

		if (pianoKey != null)
		{
			pianoKey.HideColor();
		}
	}

	public void ShowPressedKey(int midiNote, bool show)
	{
		PianoKey pianoKey = GetPianoKeyForMidiNote(midiNote);

		if (pianoKey != null)
		{
			pianoKey.ShowKeyPress(show);
		}
	}

	public void ShowKeyHighlight(int midiNote, bool show, bool showPast)
	{
		PianoKey pianoKey = GetPianoKeyForMidiNote(midiNote);

		if (pianoKey != null)
		{
			pianoKey.ShowKeyHighlight(show, showPast);
		}
	}

	public void CenterKeyboardToMidiNote(int midiNote)
	{
		float keyCenterPositionInPixels = GetKeyHorizontalCenterPositionInPixels(midiNote);

		Vector3 keyRootLocalPosition = pianoKeysRootRectTransform.localPosition;
		// Negating the note's center shifts the root so that note sits at the root's zero x.
		keyRootLocalPosition.x = -keyCenterPositionInPixels;
		pianoKeysRootRectTransform.localPosition = keyRootLocalPosition;
	}

	public void ResetAllKeys()
	{
		for (int i = 0; i < pianoKeys.Count; i++)
		{
			PianoKey pianoKey = pianoKeys[i];

			pianoKey.HideColor();
			pianoKey.ShowKeyPress(false);
			pianoKey.ShowKeyHighlight(false, false);
		}
	}

	/// <summary>
	/// Unlike ResetAllKeys, this leaves key colors in place.
	/// </summary>
	public void UnpressAllKeys()
	{
		for (int i = 0; i < pianoKeys.Count; i++)
		{
			PianoKey pianoKey = pianoKeys[i];

			pianoKey.ShowKeyPress(false);
            pianoKey.ShowKeyHighlight(false, false);
		}
	}

	public void ResetAllColors()
	{
		for (int i = 0; i < pianoKeys.Count; i++)
		{
			PianoKey pianoKey = pianoKeys[i];

			pianoKey.HideColor();
		}
	}

	/// <summary>
	/// Both arguments are fractions of the canvas height. With a height of 1000, 0.2 and 0.5 give a
	/// 300px tall root at anchored y 200; a bottom above the top gives a negative height.
	/// </summary>
	public void AdjustKeysHeight(float percentageFromTop, float percentageFromBottom)
	{
		float posYForTop = percentageFromTop * rect.height;
		float posYForBottom = percentageFromBottom * rect.height;

		Vector2 rectDimensions = pianoKeysRootRectTransform.sizeDelta;
		rectDimensions.y = posYForBottom - posYForTop;
		pianoKeysRootRectTransform.sizeDelta = rectDimensions;

		Vector2 anchoredPosition = pianoKeysRootRectTransform.anchoredPosition;
		anchoredPosition.y = posYForTop;
		pianoKeysRootRectTransform.anchoredPosition = anchoredPosition;
	}

	private Rect rect;

	public static bool IsBlackKey(int pitchClass)
	{
		// Pitch classes of the five sharps: C#, D#, F#, G# and A#.
		return pitchClass == 1 || pitchClass == 3 || pitchClass == 6 || pitchClass == 8 || pitchClass == 10;
	}
}
