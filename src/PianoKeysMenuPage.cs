/*
 * Builds an on-screen piano keyboard as a menu page and lays it out. One key per MIDI note is
 * cloned from prototypes, and each key is placed on a white-key-unit axis scaled to pixels. The
 * keyboard root is shifted so that a chosen note sits at the center. Two hider images share one
 * ColorUpdater: they darken keys outside a highlight range and are deactivated once their fade
 * ends near zero alpha. Start must run before the layout calls, because it sets up the fader,
 * caches the page rect that widths and heights derive from, and creates the keys. Per-key finger,
 * press and highlight calls are routed by MIDI note through an index offset from the first key's
 * note.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PianoKeysMenuPage : MenuPage<PianoKeysMenuPage> {

    public GameObject whiteKeyPrototype;
    public GameObject blackKeyPrototype;
    public GameObject labeledRangePrototype;
    public RectTransform pianoKeysRootRectTransform;
    public Image leftPianoKeysHider;
    public Image rightPianoKeysHider;
    ColorUpdater pianoKeysHideFader;

    /// <summary>
    /// One key per note from firstKeyMidiNote up to, but not including, lastKeyMidiNote, in
    /// ascending order; GetPianoKeyForMidiNote relies on that order to index by note.
    /// </summary>
    readonly List<PianoKey> pianoKeys = new List<PianoKey>();
    /// <summary>
    /// Bounds of the created keys. CreatePianoKeys' loop is exclusive, so lastKeyMidiNote itself
    /// gets no key; ShowMidiNoteRange replaces both bounds when a request reaches outside them.
    /// </summary>
    int firstKeyMidiNote = 32;
    int lastKeyMidiNote = 92;
    readonly List<PianoKeyLabeledRange> labeledRanges = new List<PianoKeyLabeledRange>();
    /// <summary>
    /// Both start at zero and are set only through SetWhiteKeyWidthInPixels, which keeps a black
    /// key at half a white key.
    /// </summary>
    float whiteKeyWidthInPixels;
    float blackKeyWidthInPixels;

    bool shouldBeVisible;
    /// <summary>
    /// Cached in Start. On the first enable OnEnable runs before Start, so there it still holds a
    /// zero-sized rect; Start then sizes the root again.
    /// </summary>
    Rect rect;

    /// <summary>
    /// Key centers per pitch class, in white-key widths from the octave's C. White keys sit on
    /// whole numbers 0 to 6 and black keys fall between them, so one octave spans 7 units.
    /// </summary>
    public static readonly float[] PianoKeysCenterPositionsByPitchClass =
        new float[]{
            0, 0.4f, 1, 1.6f, 2,
            3, 3.4f, 4, 4.5f, 5, 5.6f, 6
    };

    public static void Show() {
        CreateInstance();
        Instance.Open();
    }

    public static void Hide() {
        // Does nothing when no instance exists or the page is inactive, so it can be called
        // freely.
        if (Instance == null ||
            !Instance.isActiveAndEnabled) {
            return;
        }
        Instance.Close();
    }

    public static void SetVisibleIfExists(bool setVisible) {
        // Showing is refused while the song end page or a mini game menu is up, and any change is
        // refused while paused. A refused call leaves the canvas as it was.
        if (setVisible) {
            if (MenuPage<SongEndMenuPage>.Visible.Value ||
                MiniGameMenus.IsPresentMenu) {
                return;
            }
        }
        if (PauseMenuPage.IsPaused) {
            return;
        }
        if (Instance != null) {
            Instance.SetVisible(setVisible);
        }
    }

    static float GetKeyHorizontalCenterPosition(int midiNote) {
        // Example: note 61 gives octave 5 and pitch class 1, so the center is 0.4 + 5 * 7 = 35.4
        // units.
        int midiNoteOctave = Mathf.FloorToInt(midiNote / 12);
        int midiNotePitchClass = midiNote % 12;
        return PianoKeysCenterPositionsByPitchClass[midiNotePitchClass] + midiNoteOctave * 7;
    }

    public void SetVisible(bool setVisible) {
        shouldBeVisible = setVisible;
        // Only the Canvas is toggled and the GameObject stays active, so OnEnable does not rerun
        // and the keys keep their layout.
        GetComponent<Canvas>().enabled = shouldBeVisible;
    }

    void Start() {
        // The fader must exist before its event is subscribed, and rect must be cached before the
        // root gets the full width and 30% of the page height.
        CreateKeyHideFader();
        pianoKeysHideFader.OnFadeEnded += HandleKeysHiderFadeEnded;
        rect = gameObject.GetComponent<RectTransform>().rect;
        pianoKeysRootRectTransform.sizeDelta = new Vector2(rect.width, rect.height * 0.3f);
        CreatePianoKeys();
    }
    
    protected override void OnDestroy() {    
        if (pianoKeysHideFader != null) {
            pianoKeysHideFader.OnFadeEnded -= HandleKeysHiderFadeEnded;
        }
        base.OnDestroy();
    }

    public void ShowFingerColorsPopupPage() {
        SimpleMenuPage<FingerColorsPopup>.Show();
    }

    void OnEnable() {
        pianoKeysRootRectTransform.sizeDelta = new Vector2(rect.width, rect.height * 0.3f);
        RepositionKeys();
    }

    // It's specific to this one, so I'm letting this dance happen here.
    void CreateKeyHideFader() {
        // Reuses a ColorUpdater already on this object, or adds one. Both hiders are registered on
        // the same updater, so they always fade together. Each call registers them again, so this
        // runs only from Start.
        pianoKeysHideFader = GetComponent<ColorUpdater>();
        if (pianoKeysHideFader == null) {
            pianoKeysHideFader = gameObject.AddComponent<ColorUpdater>();
        }
        pianoKeysHideFader.colorSettables.Add(new LegacyGraphicColorSettable(leftPianoKeysHider));
        pianoKeysHideFader.colorSettables.Add(new LegacyGraphicColorSettable(rightPianoKeysHider));
        pianoKeysHideFader.speed = 1f;    
    }

    public void ShowMidiNoteRange(int firstMidiNote, int lastMidiNote) {
        // Keys are rebuilt only when the request reaches past the current bounds; a narrower range
        // keeps the existing keys and only changes their scale.
        if (firstMidiNote < firstKeyMidiNote
            || lastMidiNote > lastKeyMidiNote) {
            firstKeyMidiNote = firstMidiNote;
            lastKeyMidiNote = lastMidiNote;
            CreatePianoKeys();
        }

        int noteCount = lastMidiNote - firstMidiNote;
        // Example: notes 48 to 72 give noteCount 24 and 24 * 7 / 12 = 14 white keys, so each white
        // key is rect.width / 14 wide. Max with 1 keeps a single-note range, where the count is 0,
        // from dividing by zero.
        float visibleKeyCount = noteCount * (7f / 12f);

        int neededWhiteKeyCount = Mathf.Max(1, Mathf.CeilToInt(visibleKeyCount));
        float pianoWidth = rect.width;
        float whiteKeyWidth = pianoWidth / neededWhiteKeyCount;

        SetWhiteKeyWidthInPixels(whiteKeyWidth);
        RepositionKeys();
       
        // The midpoint is truncated: notes 48 and 73 give 60.5, which becomes 60.
        int middlePianoKeyMidiNote = (int)((firstMidiNote + lastMidiNote) * 0.5f);
        // Centering comes after the width change, because a note's pixel position depends on the
        // new key width.
        CenterKeyboardToMidiNote(middlePianoKeyMidiNote);
    }

    void SetWhiteKeyWidthInPixels(float newWhiteKeyWidthInPixels) {
        whiteKeyWidthInPixels = newWhiteKeyWidthInPixels;
        blackKeyWidthInPixels = 0.5f * whiteKeyWidthInPixels;
    }

    float GetKeyHorizontalCenterPositionInPixels(int midiNote) {
        return whiteKeyWidthInPixels * GetKeyHorizontalCenterPosition(midiNote);
    }

    /// <summary>
    /// Old keys are destroyed first. Destroy is deferred to the end of the frame, while the list is
    /// cleared at once.
    /// </summary>
    public void CreatePianoKeys() {
        for (int i = 0; i < pianoKeys.Count; i++) {
            Destroy(pianoKeys[i].gameObject);
        }
        pianoKeys.Clear();

        for (int midiNote = firstKeyMidiNote; midiNote < lastKeyMidiNote; midiNote++) {
            int pitchClass = midiNote % 12;
            bool isBlackKey = IsBlackKey(pitchClass);
            GameObject keyOb;
            if (isBlackKey) {
                keyOb = (GameObject)Instantiate(blackKeyPrototype);
            } else {
                keyOb = (GameObject)Instantiate(whiteKeyPrototype);
            }
            // Every key goes under the white prototype's parent, so black and white keys share one
            // sibling order.
            keyOb.transform.SetParent(whiteKeyPrototype.transform.parent);
                
            PianoKey key = keyOb.GetComponent<PianoKey>();
            key.SetMidiNote(midiNote);
            pianoKeys.Add(key);
            
            keyOb.SetActive(true);
        }
        // The clones were activated one by one above, so hiding the prototypes afterwards leaves
        // only real keys visible.
        whiteKeyPrototype.SetActive(false);
        blackKeyPrototype.SetActive(false);

        // Make visually sure black keys are on top.
        for (int i = 0; i < pianoKeys.Count; i++) {
            bool isBlackKey = IsBlackKey(pianoKeys[i].MidiNote % 12);
            if (isBlackKey) {
                // Moving a black key one step later puts it after the white key that follows it.
                // Black keys are never adjacent, so each one is drawn above both neighbours: C,
                // C#, D becomes C, D, C#.
                int siblingIndex = pianoKeys[i].KeyRect.GetSiblingIndex() + 1;
                pianoKeys[i].KeyRect.SetSiblingIndex(siblingIndex);
            }
        }
    }

    /// <summary>
    /// The label spans from the center of one note to the center of the other at the current key
    /// width, so it belongs after ShowMidiNoteRange. Labels pile up until ResetRangeLabels is
    /// called.
    /// </summary>
    public void ShowNoteRangeLabel(int fromMidiNote, int toMidiNote, string label) {
        GameObject rangeOb = (GameObject) Instantiate(labeledRangePrototype);
        rangeOb.transform.SetParent(labeledRangePrototype.transform.parent);
        rangeOb.transform.localScale = Vector3.one;

        PianoKeyLabeledRange rangeGraphic = rangeOb.GetComponent<PianoKeyLabeledRange>();
        labeledRanges.Add(rangeGraphic);
        rangeGraphic.label.text = label;

        float fromPosInPixels = GetKeyHorizontalCenterPositionInPixels(fromMidiNote);
        float toPosInPixels = GetKeyHorizontalCenterPositionInPixels(toMidiNote);
        // Example at 20 px per white key: note 60 lies at 35 units (700 px) and note 64 at 37
        // units (740 px), giving a center of 720 px and a width of 40 px.
        float centerPosInPixels = 0.5f * (fromPosInPixels + toPosInPixels);

        rangeGraphic.rootRect.transform.LookDownAlongZAxisAndShiftXAxisBy(
            centerPosInPixels );

        rangeOb.name = "Range label " + label;

        var rangeSize = rangeGraphic.rangeRect.sizeDelta;
        rangeSize.x = toPosInPixels - fromPosInPixels;
        rangeGraphic.rangeRect.sizeDelta = rangeSize;

        rangeOb.SetActive(true);
    }
    
    public void ResetRangeLabels() {
        for (int i = 0; i < labeledRanges.Count; i++) {
            Destroy(labeledRanges[i].gameObject);
        }
        labeledRanges.Clear();
    }

    public void PositionHighlightKeyArea(int fromMidiNote, int toMidiNote) {
        // The left hider's edge goes to the left edge of the first key and the right hider's edge
        // to the right edge of the last key, leaving that range uncovered.
        PositionHighlightArea(fromMidiNote, leftPianoKeysHider, false);
        PositionHighlightArea(toMidiNote, rightPianoKeysHider, true);
    }

    public void ShowHighlightArea(bool visible) {
        
        // The left hider's state stands for both, since the two are always switched together.
        bool isWasVisible = leftPianoKeysHider.gameObject.activeInHierarchy; 
        if (!isWasVisible && visible) {
            leftPianoKeysHider.gameObject.SetActive(visible);
            rightPianoKeysHider.gameObject.SetActive(visible);
        }
        
        float targetAlpha = visible ? 0.8f : 0F;
        // Fades to 80% black or to transparent. Hiding leaves the hiders active until
        // HandleKeysHiderFadeEnded sees the faded alpha.
        pianoKeysHideFader.UpdateColors(new Color(0, 0, 0, targetAlpha));
    }
    
    public static bool IsBlackKey(int pitchClass) {
        return pitchClass == 1 ||
            pitchClass == 3 ||
            pitchClass == 6 ||
            pitchClass == 8 ||
            pitchClass == 10;
    }

    void HandleKeysHiderFadeEnded(object sender, System.EventArgs args) {
        // Only the left hider is checked because both share the fader. A value below 0.05 counts
        // as faded out, and a fade up to 0.8 leaves them active.
        bool isFadedOut = leftPianoKeysHider.color.a <= 0.05f;
        if (isFadedOut) {
            leftPianoKeysHider.gameObject.SetActive(false);
            rightPianoKeysHider.gameObject.SetActive(false);
        }
    }

    void PositionHighlightArea(int midiNote, Image hider, bool isRightHider) {
        float keyCenterInPixels = GetKeyHorizontalCenterPositionInPixels(midiNote);
        float keyWidth = GetKeyWidthInPixels(midiNote);
        // Example: a white key centered at 700 px with width 20 puts the left hider at 690 px and
        // the right one at 710 px.
        float offset = (isRightHider ? 0.5f : -0.5f) * keyWidth;
        keyCenterInPixels += offset;
        hider.transform.LookDownAlongZAxisAndShiftXAxisBy(keyCenterInPixels);
        // Moving the hider to the last sibling draws it over every key.
        hider.GetComponent<RectTransform>().SetAsLastSibling();
    }

    float GetKeyWidthInPixels(int midiNote) {
        bool isBlack = IsBlackKey(midiNote % 12);
        return isBlack ? blackKeyWidthInPixels : whiteKeyWidthInPixels;
    }

    public void RepositionKeys() {
        for (int i = 0; i < pianoKeys.Count; i++) {
            PianoKey key = pianoKeys[i];
            key.SetKeyPixelWidth(GetKeyWidthInPixels(key.MidiNote));
            float horPositionInPixels = GetKeyHorizontalCenterPositionInPixels(key.MidiNote);
            key.SetHorizontalPositionInPixels(horPositionInPixels);
            key.ResetScale();
        }
    }

    public void SetKeyNaming(PianoKey.NoteNaming noteNaming) {
        for (int i = 0; i < pianoKeys.Count; i++) {
            pianoKeys[i].SetNoteNaming(noteNaming);
        }
    }

    PianoKey GetPianoKeyForMidiNote(int midiNote) {
        // Example: with the first key at note 32, note 60 maps to index 28. Notes outside the keys
        // return null, and the callers below then do nothing.
        int idx = midiNote - firstKeyMidiNote;
        if (idx < 0 || idx >= pianoKeys.Count) {
            return null;
        }
        return pianoKeys[idx];
    }

    public void AssignFinger(int midiNote, int? finger) {
        PianoKey key = GetPianoKeyForMidiNote(midiNote);
        if (key != null) {
            key.AssignFinger(finger);
            key.UpdateFingerState();
        }
    }

    public void SetPressing(int midiNote, bool pressing) {
        PianoKey key = GetPianoKeyForMidiNote(midiNote);
        if (key != null) {
            key.SetPressing(pressing);
            key.UpdateFingerState();
        }
    }

    public void SetHighlighting(int midiNote, PianoKey.HighlightState highlighting,
                                bool colorIsGrey = false) {
        PianoKey key = GetPianoKeyForMidiNote(midiNote);
        if (key != null) {
            key.SetHighlighting(highlighting, colorIsGrey);
        }
    }

    public void CenterKeyboardToMidiNote(int midiNote) {
        float horPosInPixels = GetKeyHorizontalCenterPositionInPixels(midiNote);
        Vector3 posInPixels = pianoKeysRootRectTransform.localPosition;
        // Negating the note's position moves the root so that the note's center lands at x = 0 of
        // the root's parent.
        posInPixels.x = -horPosInPixels;
        pianoKeysRootRectTransform.localPosition = posInPixels;
    }

    /// <summary>
    /// Clears highlight, press, finger and color. UnpressAllKeys keeps fingers and colors, and
    /// ResetAllColors keeps highlight and press state.
    /// </summary>
    public void ResetAllKeys() {
        for (int i = 0; i < pianoKeys.Count; i++) {
            PianoKey key = pianoKeys[i];
            key.SetHighlighting(PianoKey.HighlightState.None);
            key.SetPressing(false);
            key.AssignFinger(null);
            key.ResetColor();
            key.UpdateFingerState();
        }
    }

    public void UnpressAllKeys() {
        for (int i = 0; i < pianoKeys.Count; i++) {
            PianoKey key = pianoKeys[i];
            key.SetHighlighting(PianoKey.HighlightState.None);
            key.SetPressing(false);
            key.UpdateFingerState();
        }
    }

    public void ResetAllColors() {
        for (int i = 0; i < pianoKeys.Count; i++) {
            PianoKey key = pianoKeys[i];
            key.AssignFinger(null);
            key.ResetColor();
            key.UpdateFingerState();
        }
    }

    // y coordinates are relative to height of this canvas.
    public void AdjustKeysHeight(float keysAreaTopYPoint, float keysAreaBottomYPoint) {
        // we want numbers from 0-1, since we want the same percentage across all dpi's.
        float keysAreaTopYRatio = keysAreaTopYPoint * rect.height;
        // Both values are pixels once multiplied by rect.height. Example: top 0.2 and bottom 0.5
        // on a 1000 px page give 200 and 500.
        float keysAreaBottomYRatio = keysAreaBottomYPoint * rect.height;
        // adjust the size of the bottom (anchored at center vertically) so it matches the 
        // top. (there's no need to alter the top, because it is anchored at the bottom).
        // Then, once we have the size of the piano sorted out, we move the entire piano 
        // so that its anchor point (the bottom) matches the top of the graph.
        Vector2 newPianoSizeDelta = pianoKeysRootRectTransform.sizeDelta;
        // With the example values the root becomes 300 px tall and sits at y = 200.
        newPianoSizeDelta.y = keysAreaBottomYRatio - keysAreaTopYRatio;
        pianoKeysRootRectTransform.sizeDelta = newPianoSizeDelta;
        
        Vector2 newPianoRootPosition = pianoKeysRootRectTransform.anchoredPosition;
        newPianoRootPosition.y = keysAreaTopYRatio;
        pianoKeysRootRectTransform.anchoredPosition = newPianoRootPosition;
    }


}
