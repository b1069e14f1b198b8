/*
 * Builds and drives an on-screen piano keyboard inside a menu page, with one key object for each
 * MIDI note from firstKeyMidiNote up to, but not including, lastKeyMidiNote. Each key is cloned
 * from a white or a black prototype. Key positions come from a fixed table of positions per pitch
 * class, measured in white-key widths, and are scaled by a pixel width that ShowMidiNoteRange
 * derives from the cached page rect; the root is then shifted to center a chosen note. Start sets
 * up the fader for the two hider images and builds the keys. Other code presses, highlights and
 * assigns fingers to keys by MIDI note, through the pianoKeys list.
 */
using System;
using System.Collections.Generic;
using MusicRepresentations;
using Songs;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Utilities;
using Random = UnityEngine.Random;

public class PianoKeysMenuPage : MenuPage<PianoKeysMenuPage>
{

    public GameObject whiteKeyPrototype;
    public GameObject blackKeyPrototype;
    public GameObject labeledRangePrototype;
    public RectTransform pianoKeysRootRectTransform;
    public Image leftPianoKeysHider;
    public Image rightPianoKeysHider;

    /// <summary>
    /// Ordered by ascending MIDI note with no gaps, so index i holds note firstKeyMidiNote + i;
    /// GetPianoKeyForMidiNote depends on this.
    /// </summary>
    private List<PianoKey> pianoKeys = new List<PianoKey>();
    /// <summary>
    /// The range is half-open: CreatePianoKeys builds notes from this value up to lastKeyMidiNote -
    /// 1, which by default gives 60 keys, notes 32 to 91.
    /// </summary>
    private int firstKeyMidiNote = 32;
    private int lastKeyMidiNote = 92;
    private List<PianoKeyLabeledRange> labeledRanges = new List<PianoKeyLabeledRange>();

    /// <summary>
    /// Fades the colors of both hider images together; it is assigned in CreateKeyHideFader, which
    /// Start calls.
    /// </summary>
    private ColorUpdater pianoKeysHideFader = null;

    // Keyboard calculated sizes
    private float whiteKeyWidthInPixels = 0;
    /// <summary>
    /// These widths are set only by SetWhiteKeyWidthInPixels and stay 0 until ShowMidiNoteRange
    /// runs, so any earlier RepositionKeys call gives every key a zero width and a zero position.
    /// </summary>
    private float blackKeyWidthInPixels = 0;

    // Cached calculations
    private bool shouldBeVisible = false;
    /// <summary>
    /// Cached in OnEnable and Start and read by every later sizing call, so the page size is not
    /// re-read elsewhere.
    /// </summary>
    private Rect rect;

    public static void Show()
    {
        CreateInstance().Open();
    }

    /// <summary>
    /// Returns early when there is no instance or when it is inactive or disabled, so it can be
    /// called whether or not the page is open.
    /// </summary>
    public static void Hide()
    {
        if (Instance == null || !Instance.isActiveAndEnabled)
        {
            return;
        }
        Instance.Close();
    }

    /// <summary>
    /// Showing is refused while the song-end page or a mini-game menu is up. Any change, show or
    /// hide, is refused while the game is paused; a hide request skips only the first check.
    /// </summary>
    public static void SetVisibleIfExists(bool visible)
    {
        if (visible)
        {
            if (MenuPage<SongEndMenuPage>.Visible.Value ||
                MiniGameMenus.IsPresentMenu)
            {
                return;
            }
        }
        if(PauseMenuPage.IsPaused)
        {
            return;
        }
        if (Instance != null)
        {
            Instance.SetVisible(visible);
        }
    }
    static float GetKeyHorizontalCenterPosition(int midiNote)
    {
        // For note 61 the octave is 5 and the pitch class 1, so the center is 0.4 + 35 = 35.4
        // white-key widths from the lowest C.
        int octave = Mathf.FloorToInt(midiNote / 12);
        int pitchClass = midiNote % 12;
        return PianoKeysCenterPositionsByPitchClass[pitchClass] + octave * 7;
    }

    /// <summary>
    /// The center of each pitch class within an octave, in white-key widths from C. White keys sit
    /// on the whole numbers 0 to 6 and black keys sit between them, so one octave spans 7 widths.
    /// </summary>
    public static readonly float[] PianoKeysCenterPositionsByPitchClass = new float[12]
    {
        0.0f,       // C
        0.4f,       // C#
        1.0f,       // D
        1.6f,       // Eb
        2.0f,       // E
        3.0f,       // F
        3.4f,       // F#
        4.0f,       // G
        4.5f,       // G#
        5.0f,       // A
        5.6f,       // Bb
        6.0f        // B
    };

    /// <summary>
    /// Only the Canvas is toggled, so the object stays active and every key keeps its state.
    /// </summary>
    public void SetVisible(bool visible)
    {
        shouldBeVisible = visible;
        gameObject.GetComponent<Canvas>().enabled = shouldBeVisible;
    }

    void Start()
    {
        CreateKeyHideFader();
        // This lets the hider images be switched off once a fade-out finishes; OnDestroy removes
        // the handler.
        pianoKeysHideFader.OnFadeEnded += HandleKeysHiderFadeEnded;

        rect = gameObject.GetComponent<RectTransform>().rect;
        CreatePianoKeys();
    }

    protected override void OnDestroy()
    {
        // The null check covers a page that is destroyed before Start has assigned the fader.
        if (pianoKeysHideFader != null) {
            pianoKeysHideFader.OnFadeEnded -= HandleKeysHiderFadeEnded;
        }

        base.OnDestroy();
    }

    public void ShowFingerColorsPopupPage()
    {
        FingerColorsPopup.Show();
    }

    private void OnEnable()
    {
        // Update size
        rect = gameObject.GetComponent<RectTransform>().rect;
        // The keyboard root takes the full page width and 30% of its height, so a 1920x1080 rect
        // gives 1920x324. On the first enable Unity runs this before Start, when no keys exist
        // yet, so the reposition below does nothing.
        pianoKeysRootRectTransform.sizeDelta = new Vector2(rect.width, rect.height * 0.3f);
        RepositionKeys();
    }
    
    private void CreateKeyHideFader()
    {
        // Reuses a ColorUpdater already on the object or adds one. Each call appends both hiders
        // to its list again.
        pianoKeysHideFader = GetComponent<ColorUpdater>();
        if (pianoKeysHideFader == null)
        {
            pianoKeysHideFader = gameObject.AddComponent<ColorUpdater>();
        }

        pianoKeysHideFader.colorSettables.Add(new ImageColorSettable(leftPianoKeysHider));
        pianoKeysHideFader.colorSettables.Add(new ImageColorSettable(rightPianoKeysHider));

        pianoKeysHideFader.speed = 1.0f;
    }

    /// <summary>
    /// If either requested bound lies outside the built range, both bounds are replaced by the
    /// requested ones and all keys are rebuilt; otherwise the existing keys are only resized. For
    /// notes 48 to 72, noteCount is 24 and gives 14 white keys, so a 1400-pixel rect makes each
    /// white key 100 pixels wide and the keyboard is centered on note 60.
    /// </summary>
    public void ShowMidiNoteRange(int firstMidiNote, int lastMidiNote)
    {
        // Check if we need different amount of keys (hence different sizes)
        if (firstMidiNote < firstKeyMidiNote || 
            lastMidiNote > lastKeyMidiNote)
        {
            firstKeyMidiNote = firstMidiNote;
            lastKeyMidiNote = lastMidiNote;
            CreatePianoKeys();
        }

        // Calculate the size we should use
        int noteCount = lastMidiNote - firstMidiNote;
        float whiteKeyCount = noteCount * (7.0f / 12.0f);
        // Max(1, ...) keeps the divisor positive when both notes are equal.
        int whiteKeysOnScreen = Mathf.Max(1, Mathf.CeilToInt(whiteKeyCount));
        float screenWidth = rect.width;
        float whiteKeyWidth = screenWidth / whiteKeysOnScreen;
        
        // Set sizes
        SetWhiteKeyWidthInPixels(whiteKeyWidth);

        // Move the keys to the correct position
        RepositionKeys();
        CenterKeyboardToMidiNote((firstMidiNote + lastMidiNote) / 2);
    }

    private void SetWhiteKeyWidthInPixels(float width)
    {
        whiteKeyWidthInPixels = width;
        blackKeyWidthInPixels = 0.5f * whiteKeyWidthInPixels;
    }
    
    private float GetKeyHorizontalCenterPositionInPixels(int midiNote)
    {
        return whiteKeyWidthInPixels * GetKeyHorizontalCenterPosition(midiNote);
    }

    /// <summary>
    /// Runs after every fade. Both hiders are deactivated only when the left hider's alpha has
    /// ended at or below 0.05, so a fade-in leaves them active.
    /// </summary>
    private void HandleKeysHiderFadeEnded(object sender, EventArgs args)
    {
        // If keys are being hidden, turn off the objects
        if (leftPianoKeysHider.color.a <= 0.05f)
        {
            leftPianoKeysHider.gameObject.SetActive(false);
            rightPianoKeysHider.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the hider's anchor at the outer edge of the given key, half a key width left of its
    /// center for the left hider or right of it for the right hider. A 100-pixel white key centered
    /// at 3500 puts the right hider at 3550. The hider is then made the last sibling so that it
    /// draws over the keys.
    /// </summary>
    private void PositionHighlightArea(int midiNote, Image highlight, bool isRight)
    {
        float positionInPixels = GetKeyHorizontalCenterPositionInPixels(midiNote);
        float widthInPixels = GetKeyWidthInPixels(midiNote);
        float positionMultiplier = (isRight ? 0.5f : -0.5f);
        positionInPixels += positionMultiplier * widthInPixels;
        highlight.transform.SetAnchoredRelativeXPosition(positionInPixels);
        highlight.GetComponent<RectTransform>().SetAsLastSibling();
    }

    private float GetKeyWidthInPixels(int midiNote)
    {
        var isBlackKey = IsBlackKey(midiNote % 12);
        return isBlackKey ? blackKeyWidthInPixels : whiteKeyWidthInPixels;
    }

    /// <summary>
    /// Expects a pitch class that has already been reduced modulo 12; callers pass midiNote % 12.
    /// </summary>
    public static bool IsBlackKey(int pitchClass)
    {
        // 1: C#, 3: D#, 6: F#, 8: G#, 10: A#
        return pitchClass == 1 ||
               pitchClass == 3 ||
               pitchClass == 6 ||
               pitchClass == 8 ||
               pitchClass == 10;
    }

    public void RepositionKeys()
    {
        // Applies the current pixel widths to every key, so a size change shows only after
        // SetWhiteKeyWidthInPixels and then this call.
        for (int i = 0; i < pianoKeys.Count; i++)
        {
            PianoKey key = pianoKeys[i];
            key.SetKeyPixelWidth(GetKeyWidthInPixels(key.MidiNote));
            float positionInPixels = GetKeyHorizontalCenterPositionInPixels(key.MidiNote);
            key.SetHorizontalPositionInPixels(positionInPixels);
            key.ResetScale();
        }
    }

    public void CreatePianoKeys()
    {
        // Destroy old ones
        for (int i = 0; i < pianoKeys.Count; i++)
        {
            Destroy(pianoKeys[i].gameObject);
        }
        // The list is emptied at once, while Unity destroys the old key objects at the end of the
        // frame.
        pianoKeys.Clear();

        // Create the piano keys
        for (int midiNote = firstKeyMidiNote; midiNote < lastKeyMidiNote; midiNote++) {
            int pitchClass = midiNote % 12;
            var isBlackKey = IsBlackKey(pitchClass);
            // Instantiate
            GameObject keyObject;
            if (isBlackKey) {
                keyObject = Instantiate(blackKeyPrototype);
            } else {
                keyObject = Instantiate(whiteKeyPrototype);
            }
            // Parent the instance
            keyObject.transform.SetParent(whiteKeyPrototype.transform.parent);
            // Initialize it
            PianoKey key = keyObject.GetComponent<PianoKey>();
            key.SetMidiNote(midiNote);
            pianoKeys.Add(key);
            // Activate it
            keyObject.SetActive(true);
        }

        // The prototypes are hidden after cloning so that they do not show as extra keys; each
        // clone was activated on its own.
        whiteKeyPrototype.SetActive(false);
        blackKeyPrototype.SetActive(false);

        // Put white keys before their neighbors to ensure black keys are overlapping them
        for (int i = 0; i < pianoKeys.Count; i++)
        {
            var isBlackKey = IsBlackKey(pianoKeys[i].MidiNote % 12);
            if (isBlackKey)
            {
                // Each black key moves one place later than its creation position, past the
                // following white key, so that it renders above both of its neighbors; C, C#, D
                // becomes C, D, C#.
                int siblingIndex = pianoKeys[i].KeyRect.GetSiblingIndex() + 1;
                pianoKeys[i].KeyRect.SetSiblingIndex(siblingIndex);
            }
        }
    }

    /// <summary>
    /// The label is centered between the two key centers, and its bar spans the distance between
    /// them. With 100-pixel white keys, notes 60 and 64 have centers at 3500 and 3700, giving a
    /// label at 3600 and a bar 200 wide. Positions use the widths at the time of the call and are
    /// not changed by RepositionKeys. Labels build up until ResetRangeLabels is called.
    /// </summary>
    public void ShowNoteRangeLabel(int startMidiNote, int endMidiNote, string rangeName)
    {
        // Instantiate
        GameObject labelObject = Instantiate<GameObject>(labeledRangePrototype);
        // Parent the instance
        labelObject.transform.SetParent(labeledRangePrototype.transform.parent);
        // SetParent keeps the world scale by default, so the local scale is set back to one
        // afterwards.
        labelObject.transform.localScale = Vector3.one;
        // Initialize it
        var label = labelObject.GetComponent<PianoKeyLabeledRange>();
        labeledRanges.Add(label);

        label.label.text = rangeName;
        float keyXPositionLeft = GetKeyHorizontalCenterPositionInPixels(startMidiNote);
        float keyXPositionRight = GetKeyHorizontalCenterPositionInPixels(endMidiNote);
        float labelCenterXPosition = 0.5f * (keyXPositionLeft + keyXPositionRight);
        label.rootRect.transform.SetAnchoredRelativeXPosition(labelCenterXPosition);
        labelObject.name = "Range label " + rangeName;

        Vector2 rangeSize = label.rangeRect.sizeDelta;
        rangeSize.x = keyXPositionRight - keyXPositionLeft;
        label.rangeRect.sizeDelta = rangeSize;

        // Activate it last
        labelObject.SetActive(true);
    }

    public void ResetRangeLabels()
    {
        // Destroy old ones
        for (int i = 0; i < labeledRanges.Count; i++)
        {
            Destroy(labeledRanges[i].gameObject);
        }
        labeledRanges.Clear();
    }

    public void PositionHighlightKeyArea(int leftMidiNote, int rightMidiNote)
    {
        PositionHighlightArea(leftMidiNote, leftPianoKeysHider, false);
        PositionHighlightArea(rightMidiNote, rightPianoKeysHider, true);
    }

    public void ShowHighlightArea(bool show)
    {
        // When hiding, the hiders stay active until the fade ends and HandleKeysHiderFadeEnded
        // turns them off. When shown, the hiders fade to black at 0.8 alpha.
        bool wasShowing = leftPianoKeysHider.gameObject.activeInHierarchy;
        if (!wasShowing && show)
        {
            // Force objects active to retrieve the alpha of the color property of images
            leftPianoKeysHider.gameObject.SetActive(show);
            rightPianoKeysHider.gameObject.SetActive(show);
        }
        float alpha = show ? 0.8f : 0.0f;
        pianoKeysHideFader.UpdateColors(new Color(0, 0, 0, alpha));
    }

    public void SetKeyNaming(PianoKey.NoteNaming naming)
    {
        for (int i = 0; i < pianoKeys.Count; i++)
        {
            pianoKeys[i].SetNoteNaming(naming);
        }
    }

    PianoKey GetPianoKeyForMidiNote(int midiNote)
    {
        // With the default first note 32, note 40 maps to index 8; notes outside the built range
        // return null, and the callers below then do nothing.
        var noteIndex = midiNote - firstKeyMidiNote;
        if (noteIndex < 0 || noteIndex >= pianoKeys.Count)
        {
            return null;
        }
        return pianoKeys[noteIndex];
    }

    public void AssignFinger(int midiNote, int? finger)
    {
        PianoKey key = GetPianoKeyForMidiNote(midiNote);
        if (key != null)
        {
            key.AssignFinger(finger);
            key.UpdateFingerState();
        }
    }

    public void SetPressing(int midiNote, bool pressing)
    {
        PianoKey key = GetPianoKeyForMidiNote(midiNote);
        if (key != null)
        {
            key.SetPressing(pressing);
            key.UpdateFingerState();
        }
    }

    public void SetHighlighting(int midiNote, PianoKey.Highlighting highlighting, bool isRed = false)
    {
        PianoKey key = GetPianoKeyForMidiNote(midiNote);
        if (key != null)
        {
            key.SetHighlighting(highlighting, isRed);
        }
    }

    /// <summary>
    /// Only x is changed, so the y offset set by AdjustKeysHeight is kept.
    /// </summary>
    public void CenterKeyboardToMidiNote(int midiNote)
    {
        float keyPosition = GetKeyHorizontalCenterPositionInPixels(midiNote);
        var localPosition = pianoKeysRootRectTransform.localPosition;
        localPosition.x = -keyPosition;
        pianoKeysRootRectTransform.localPosition = localPosition;
    }

    /// <summary>
    /// Clears highlighting, pressing, finger and color; UnpressAllKeys keeps fingers and colors,
    /// and ResetAllColors keeps pressing and highlighting.
    /// </summary>
    public void ResetAllKeys()
    {
        // Reset all the keys
        for (int i = 0; i < pianoKeys.Count; i++)
        {
            PianoKey key = pianoKeys[i];
            key.SetHighlighting(PianoKey.Highlighting.None, false);
            key.SetPressing(false);
            key.AssignFinger(null);
            key.ResetColor();
            key.UpdateFingerState();
        }
    }

    public void UnpressAllKeys()
    {
        // Unpress all the keys
        for (int i = 0; i < pianoKeys.Count; i++)
        {
            PianoKey key = pianoKeys[i];
            key.SetHighlighting(PianoKey.Highlighting.None, false);
            key.SetPressing(false);
            key.UpdateFingerState();
        }
    }

    public void ResetAllColors()
    {
        // For all the keys, reset their colors
        for (int i = 0; i < pianoKeys.Count; i++)
        {
            PianoKey key = pianoKeys[i];
            key.AssignFinger(null);
            key.ResetColor();
            key.UpdateFingerState();
        }
    }

    /// <summary>
    /// The inputs are fractions of the cached page height: 0.1 and 0.4 on a 1000-pixel rect give a
    /// root 300 pixels tall, placed 100 pixels up.
    /// </summary>
    public void AdjustKeysHeight(float startHeight01, float endHeight01)
    {
        float startY = startHeight01 * rect.height;
        float endY = endHeight01 * rect.height;
        Vector2 size = pianoKeysRootRectTransform.sizeDelta;
        size.y = endY - startY;
        pianoKeysRootRectTransform.sizeDelta = size;
        Vector2 position = pianoKeysRootRectTransform.anchoredPosition;
        position.y = startY;
        pianoKeysRootRectTransform.anchoredPosition = position;
    }
}
