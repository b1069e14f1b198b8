using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MusicXMLUtils.Structure;
using UnityEngine.UI;
using VisualsEpoch;
using MusicScore;
using Note = MusicScore.Note;

/// <summary>
/// Handles the visual aspects of the moving staff.
/// </summary>
public class Staff : MonoBehaviour
{
	/// <summary>
	/// Gets a value indicating how many vertical pixels correspond to one vertical step.
	/// </summary>
	/// <value>The amount of pixels for one vertical step.</value>
	public float VerticalPixelsPerStep { get; private set; }

	/// <summary>
	/// Gets the note layout root transform.
	/// If an object is a child of this transformation, it will be moved with the notes.
	/// </summary>
	/// <value>The notes transform.</value>
	public Transform ScrollingStaffContentTransform { get; private set; }

	/// <summary>
	/// Gets or sets the staff renderer which renders the lines for the Staff.
	/// </summary>
	/// <value>The staff renderer.</value>
	public SheetMusicStaffRenderer stavesRenderer;

	/// <summary>
	/// The time signature numerator label.
	/// </summary>
	public Text timeSignatureNumerator;

	/// <summary>
	/// The time signature denominator label.
	/// </summary>
	public Text timeSignatureDenominator;

	/// <summary>
	/// Label for clef. Use a font designed for this purpose.
	/// </summary>
	public Text clefLabel;

	/// <summary>
	/// A text for the name of the staff. Useful for showing e.g. "Right Hand" or "Left Hand"
	/// </summary>
	public Text staffNameLabel;

	/// <summary>
	/// The prototype for key signature accidental.
	/// </summary>
	public GameObject keySignatureAccidentalPrototype;

	/// <summary>
	/// The cursor root.
	/// </summary>
	public RectTransform cursorRoot;

	/// <summary>
	/// The cursor line.
	/// </summary>
	public RectTransform cursorLine;

	/// <summary>
	/// The cursor ball.
	/// </summary>
	public RectTransform cursorBall;

	/// <summary>
	/// The center staff line. This line is the only line that stays put while 
	/// other lines are transformed into it.
	/// </summary>
	public GameObject centerStaffLine;

	/// <summary>
	/// A rectangle around the staff lines, in the background.
	/// </summary>
	public RectTransform staffLinesBackground;

	/// <summary>
	/// The staff beginning root.
	/// This will be set to the leftmost position of the staff.
	/// </summary>
	public RectTransform staffBeginningRoot;

	/// <summary>
	/// Representations for the staff lines.
	/// </summary>
	public GameObject[] staffLines;

	/// <summary>
	/// Reference to the Unity canvas
	/// </summary>
	public Canvas sheetMusicCanvas;

	/// <summary>
	/// The scrolling staff content root.
	/// </summary>
	GameObject scrollingStaffContent;

	/// <summary>
	/// Root object for scrolling the staff background.
	/// </summary>
	public Transform staffBackgroundContentTransform;

	/// <summary>
	/// Kept as the last sibling and scrolled together with staffBackgroundContentTransform.
	/// </summary>
	public Transform staffForeGroundContentTransform;

	/// <summary>
	/// The notes fade out rect.
	/// </summary>
	public RectTransform notesFadeOutRect;

	/// <summary>
	/// Clones of notesFadeOutRect, made in Awake, covering the space above and below the staff.
	/// </summary>
	RectTransform _notesFadeOutUpper;
	RectTransform _notesFadeOutLower;

	/// <summary>
	/// Null until Start finds the camera controller.
	/// </summary>
	private ScoreMultiplierColorChanger _backgroundColorChanger;

	#region Text fonts
	/// <summary>
	/// Note head offset in pixels when a tenth of a step is 1 px; it scales with that size.
	/// </summary>
	public float norfolkNoteHeadPixelOffsetReference = 10;

	/// <summary>
	/// Music font size when a tenth of a step is 1 px, i.e. 76.
	/// </summary>
	private const float norfolkFontSizeReference = 19 * 4.0f;
	#endregion

	private RectTransform staffRectTransform;

	/// <summary>
	/// Gets the size of the music font.
	/// </summary>
	/// <value>The size of the music font.</value>
	public int MusicFontSize
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets the size of the note name font.
	/// </summary>
	/// <value>The size of the note name font.</value>
	public int NoteNameFontSize
	{
		get;
		private set;
	}

	/// <summary>
	/// The offset of a half note head from the note root position.
	/// </summary>
	float norfolkNoteHeadPixelOffset;

	/// <summary>
	/// Last set clef.
	/// </summary>
	Clef lastSetClef;

	/// <summary>
	/// The key signature accidentals.
	/// We store these so that we can clear those accidentals 
	/// that are in use later when needed.
	/// </summary>
	List<Text> keySignatureAccidentals = new List<Text>(7);

	/// <summary>
	/// Gets or sets the key signature alpha.
	/// Setting the value will set the alpha for all
	/// used accidentals.
	/// </summary>
	/// <value>The key signature alpha.</value>
	public float KeySignatureAccidentalAlpha
	{
		get
		{
			return keySignatureAccidentalPrototype.GetComponent<Text>().color.a;
		}

		set
		{
			var text = keySignatureAccidentalPrototype.GetComponent<Text>();
			text.color = text.color.WithAlpha(value);
			foreach (var accidental in keySignatureAccidentals)
				accidental.color = accidental.color.WithAlpha(value);
		}
	}

    #region Initialization
    /// <summary>
    /// VerticalPixelsPerStep stays at 10 until SetStaffHeightRatioToScreen replaces it.
    /// </summary>
    void Awake()
    {
        CreateContentFadeOutObjects();
        CreateScrollingContentRoot();

        VerticalPixelsPerStep = 10.0f;

        staffRectTransform = GetComponent<RectTransform>();

        CreateStaffLines();
    }

    /// <summary>
    /// Polls every 0.1 s until a BackgroundSceneCameraController exists, so it still works if that
    /// controller appears after the staff.
    /// </summary>
    IEnumerator Start()
    {
        var bssCam = FindObjectOfType(typeof(BackgroundSceneCameraController)) as BackgroundSceneCameraController;
        while (bssCam == null) {
            bssCam =  FindObjectOfType(typeof(BackgroundSceneCameraController)) as BackgroundSceneCameraController;
            yield return new WaitForSeconds(0.1f);
        }

        _backgroundColorChanger = bssCam.multiplierColorChanger;

        _backgroundColorChanger.CurrentColorChanged += UpdateFadeOutColors;

        // Applied once right away so the fade-outs take the current colour without waiting for the
        // first change event.
        UpdateFadeOutColors(_backgroundColorChanger, EventArgs.Empty);
    }

    void OnDestroy()
    {
        // Start may still be polling when this object is destroyed, so there may be no
        // subscription to remove.
        if (_backgroundColorChanger != null)
        {
            _backgroundColorChanger.CurrentColorChanged -= UpdateFadeOutColors;
        }
    }

    void UpdateFadeOutColors(object sender, EventArgs e)
    {
        SetFadeOutColors(_backgroundColorChanger.CurrentColor);
    }

    /// <summary>
    /// Both fade-out areas always share the background changer's current colour.
    /// </summary>
    void SetFadeOutColors(Color mainColor)
    {
        _notesFadeOutLower.GetComponent<Image>().color = mainColor;
        _notesFadeOutUpper.GetComponent<Image>().color = mainColor;
    }

    void CreateContentFadeOutObjects()
    {
        const string upperSuffix = " - upper";
        const string lowerSuffix = " - lower";

        // Create objects based on the notes fade out rect.
        GameObject fadeOutObject;
        fadeOutObject = (GameObject) Instantiate(notesFadeOutRect.gameObject);
        fadeOutObject.name = notesFadeOutRect.gameObject.name + upperSuffix;
        _notesFadeOutUpper = fadeOutObject.GetComponent<RectTransform>();

        fadeOutObject = (GameObject) Instantiate(notesFadeOutRect.gameObject);
        fadeOutObject.name = notesFadeOutRect.gameObject.name + lowerSuffix;
        _notesFadeOutLower = fadeOutObject.GetComponent<RectTransform>();

        // By default, they are created anchored to the center
        _notesFadeOutUpper.SetStretchHorizontallyKeepVertically(notesFadeOutRect, true);
        _notesFadeOutLower.SetStretchHorizontallyKeepVertically(notesFadeOutRect, true);

        // Only alter pivot if you also alter the offsets that are based on pivot location.
        _notesFadeOutUpper.pivot = notesFadeOutRect.pivot;
        // Upper clone anchored at y 0 and lower at y 1 of the parent; UpdateStaffBackground then
        // shifts each by half the staff height.
        _notesFadeOutUpper.SetAnchorY(0);

        _notesFadeOutLower.pivot = notesFadeOutRect.pivot;
        _notesFadeOutLower.SetAnchorY(1);

        // First siblings draw first, so both fade-out areas sit behind the other children, with
        // the lower one first.
        _notesFadeOutUpper.SetAsFirstSibling();
        _notesFadeOutLower.SetAsFirstSibling();
    }

    /// <summary>
    /// Creates the root transform for scrolling content.
    /// Call only once.
    /// </summary>
    public void CreateScrollingContentRoot()
    {
        // An existing root is destroyed so repeated calls leave only one content root.
        if (scrollingStaffContent != null)
        {
            Destroy(scrollingStaffContent);
        }

        scrollingStaffContent = new GameObject("NoteContentRoot");
        ScrollingStaffContentTransform = scrollingStaffContent.transform;
        // Setting parent keeps the world position, so local position and scale are reset to put
        // the root at the staff origin at unit scale.
        ScrollingStaffContentTransform.parent = transform;
        ScrollingStaffContentTransform.localPosition = Vector3.zero;
        ScrollingStaffContentTransform.localScale = Vector3.one;
        // Moved last after the new root is added, so foreground content stays drawn above the
        // scrolling notes.
        staffForeGroundContentTransform.SetAsLastSibling();
    }

    /// <summary>
    /// Creates the staff lines. Must be called only once!
    /// </summary>
    void CreateStaffLines()
    {
        // Returns early whenever staffLines already holds five entries, whatever objects they are.
        if (staffLines != null && staffLines.Length == 5)
        {
            // If called more than once for some reason, return.
            return;
        }

        staffLines = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            // Index 2 is the middle of the five lines and reuses centerStaffLine; the other four
            // are clones.
            if (i == 2)
            {
                staffLines[i] = centerStaffLine;
            }
            else
            {
                GameObject newStaffLine = (GameObject)Instantiate(centerStaffLine);
                newStaffLine.transform.SetParent(centerStaffLine.transform.parent);
                newStaffLine.transform.localPosition = Vector3.zero;
                newStaffLine.transform.localScale = Vector3.one;
                RectTransform newStaffLineTransform = newStaffLine.GetComponent<RectTransform>();
                // Clones sit right after the center line in sibling order; their heights and
                // positions are set in UpdateStaffBackground.
                newStaffLineTransform.SetSiblingIndex(centerStaffLine.GetComponent<RectTransform>().GetSiblingIndex() + 1);
                staffLines[i] = newStaffLine;
            }
        }
    }

    /// <summary>
    /// Bounds are fractions of screen height, 0 at the bottom and 1 at the top. The staff fills
    /// lowerBound to upperBound, and the fade-outs extend from it to the fade-out bounds.
    /// </summary>
    public void SetStaffHeightRatioToScreen(float lowerBound, float upperBound, float fadeOutLowerBound, float fadeOutUpperBound)
    {
        float staffHeightPixels = (upperBound - lowerBound) * (float)Screen.height;
        notesFadeOutRect.SetHeight(staffHeightPixels);

        // The five lines span eight steps, so one step is an eighth of the staff height. Bounds
        // 0.4 and 0.6 on a 1000 px screen give 200 px and 25 px per step.
        VerticalPixelsPerStep = staffHeightPixels * 0.125f;

        // Relative Y offset is defined in fractions of the parent's transform
        float staffOffsetInPixels = ((lowerBound + upperBound) * 0.5f - 0.5f) * Screen.height;
        // Midpoint of the bounds minus 0.5 gives the offset from the screen middle; bounds 0.5 and
        // 0.7 give 0.1 × 1000 = 100 px up.
        staffRectTransform.localPosition = new Vector3(0, staffOffsetInPixels, 0);

        // Half the screen width left of the origin, the left screen edge when the staff is
        // horizontally centered.
        staffBeginningRoot.localPosition = new Vector3(-0.5f * Screen.width, 0);

        // Must follow the VerticalPixelsPerStep assignment, since font sizes, line layout and the
        // key signature all derive from it.
        UpdateVerticalPixelsPerStep();
        ApplyCursorPositionUpdate();

        // Adjust vertical positions of the fade out components.
        float upperFadeOutHeightPixels = (fadeOutUpperBound - upperBound) * Screen.height;
        // Upper fade-out spans from the staff top to fadeOutUpperBound; 0.6 to 0.75 on 1000 px
        // gives 150 px.
        _notesFadeOutUpper.SetHeight(upperFadeOutHeightPixels);

        float lowerFadeOutHeightPixels = (lowerBound - fadeOutLowerBound) * Screen.height;
        _notesFadeOutLower.SetHeight(lowerFadeOutHeightPixels);

        // Horizontal width of the probable run score note highlighters
        float primaryRunScoreNoteWidthPixels = 3 * staffHeightPixels;

        List<RectTransform> rectTransformsToSetWidth = new List<RectTransform>()
        {
            notesFadeOutRect,
            _notesFadeOutLower,
            _notesFadeOutUpper
        };

        foreach (var rectTransform in rectTransformsToSetWidth)
        {
            // All three get three staff heights, e.g. 600 px for a 200 px staff.
            rectTransform.SetWidth(primaryRunScoreNoteWidthPixels);
        }
    }
    #endregion

    /// <summary>
    /// Sets the time signature.
    /// </summary>
    /// <returns><c>true</c>, if time signature was set, <c>false</c> otherwise.</returns>
    /// <param name="numerator">Numerator.</param>
    /// <param name="denominator">Denominator.</param>
    public bool SetTimeSignature(int numerator, int denominator)
    {
        bool set = false;

        // Only the changed part's label is rewritten; the result is true if either part changed.
        if (numerator != setTimeSignatureNumerator)
        {
            timeSignatureNumerator.text = numerator.ToString();
            setTimeSignatureNumerator = numerator;
            set = true;
        }

        if (denominator != setTimeSignatureDenominator)
        {
            timeSignatureDenominator.text = denominator.ToString();
            setTimeSignatureDenominator = denominator;
            set = true;
        }

        return set;
    }

    /// <summary>Shows no time signature (hides labels)</summary>
    public void ShowNoTimeSignature()
    {
        timeSignatureNumerator.text = string.Empty;
        timeSignatureDenominator.text = string.Empty;

        // Invisible time signature won't "set" anything... so clear cached values.
        setTimeSignatureNumerator = setTimeSignatureDenominator = -1;
    }

    /// <summary>
    /// -1 means nothing is shown, so any real numerator or denominator counts as a change.
    /// </summary>
    int setTimeSignatureNumerator = -1;
    int setTimeSignatureDenominator = -1;



    /// <summary>
    /// Updates the staff background.
    /// </summary>
    public void UpdateStaffBackground()
    {
        // Lines go at -4, -2, 0, 2 and 4 steps; at 25 px per step that is -100 to 100 px.
        float yPos = StepsToPixels(-4); // center line is 0.

        float staffLineWidth = StepsToPixels(0.2f);
        // Thickness is 0.2 steps but at least 2 px; at 5 px per step the 1 px result is raised to
        // 2.
        if (staffLineWidth < 2)
        {
            staffLineWidth = 2; // 2 is the limit, as lot the lines will practically invisible
        }
        // Used as the horizontal size of each line and of the background.
        float staffLineHeight = 5000;

        for (int i = 0; i < staffLines.Length; i++)
        {
            RectTransform rect = staffLines[i].GetComponent<RectTransform>();

            rect.localPosition = new Vector3(0, yPos, 0);
            rect.sizeDelta = new Vector2(staffLineHeight, staffLineWidth);

            yPos += StepsToPixels(2);
        }

        staffLinesBackground.SetWidth(staffLineHeight);

        // Eight steps reach from the lowest line to the highest.
        staffLinesBackground.SetHeight(StepsToPixels(8));

        // Fade-outs are shown only when the Staff notation alone is visible; in any other mode
        // they are hidden.
        bool staffOrTabNotation = NotationManager.Instance.CurrentVisibleNotations == NotationManager.VisibleNotations.Staff;

        // Copy staff background height to notes fade out rect.
        notesFadeOutRect.SetHeight(staffLinesBackground.GetHeight());

        // Adjust anchor offset for upper/lower fade objects.
        _notesFadeOutLower.SetAnchoredPositionY(-0.5f * staffLinesBackground.GetHeight());
        // Each is shifted by half the background height so it starts at an outer staff line.
        _notesFadeOutUpper.SetAnchoredPositionY(+0.5f * staffLinesBackground.GetHeight());

        _notesFadeOutLower.gameObject.SetActive(staffOrTabNotation);
        _notesFadeOutUpper.gameObject.SetActive(staffOrTabNotation);

        // Cursor line: want it to be visible but not 2 pixels wide.
        bool screenWidthIsEven = (Screen.width % 2 == 0);
        float cursorWidthInPixels = StepsToPixels(0.5f);
        // Rounded up, then raised by one if needed so its parity matches the screen width. At 25
        // px per step: 12.5, then 13, then 14 on an even-width screen.
        int cursorWidthInPixelsRounded = Mathf.CeilToInt(cursorWidthInPixels);

        if (screenWidthIsEven)
        {
            // Make sure the width is even to avoid ugly 2-pixel-wide line
            if (cursorWidthInPixelsRounded % 2 == 1)
            {
                cursorWidthInPixelsRounded++;
            }
        }
        else
        {
            // Make sure the width is uneven to avoid ugly 2-pixel-wide line
            if (cursorWidthInPixelsRounded % 2 == 0)
            {
                cursorWidthInPixelsRounded++;
            }
        }

        // Two pixels taller than the eight-step staff so it reaches just past both outer lines.
        cursorLine.sizeDelta = new Vector2(cursorWidthInPixelsRounded, StepsToPixels(8) + 2);
        // The ball is two steps across, the spacing between adjacent lines.
        cursorBall.sizeDelta = new Vector2(StepsToPixels(2), StepsToPixels(2));
    }

    /// <summary>
    /// Updates the vertical pixels per step.
    /// </summary>
    public void UpdateVerticalPixelsPerStep()
    {
        // A tenth of a step is the unit for the font references. At 10 px per step this is 1 px,
        // giving MusicFontSize 76, note head offset 10 px and NoteNameFontSize 20; at 25 px per
        // step 190, 25 and 50.
        float oneStepInPixels = StepsToPixels(0.1f);

        MusicFontSize = Mathf.RoundToInt(oneStepInPixels * norfolkFontSizeReference);
        norfolkNoteHeadPixelOffset = oneStepInPixels * norfolkNoteHeadPixelOffsetReference;
        NoteNameFontSize = Mathf.RoundToInt(StepsToPixels(2));

        UpdateStaffBackground();

        UpdateAllFontSizes();
        UpdateClefPosition();

        // Last, because the rebuild reads the new MusicFontSize and note head offset.
        ForceUpdateKeySignature();
    }

    void UpdateClefPosition()
    {
        // Nothing to position until SetClef has run.
        if (lastSetClef != null)
        {
            float clefYCoord = GetClefYOnStaff(lastSetClef);
            var clefTransform = clefLabel.GetComponent<RectTransform>();

            // The clef sits two steps right of the staff origin.
            clefTransform.localPosition = new Vector3(StepsToPixels(2), clefYCoord);
        }
    }

    /// <summary>
    /// Gets the clef y on staff. This is the center of the clef glyph.
    /// </summary>
    /// <returns>The clef y on staff.</returns>
    /// <param name="clef">Clef.</param>
    /// <param name="norfolkClefOffset">Offset for applying to clef Y. Default value originates from Norfolk M clef CaGa.</param>
    public float GetClefYOnStaff(Clef clef, float norfolkClefOffset = 0.40f)
    {
        // Adds a 0.4 step glyph offset to the clef line; line 2 at 25 px per step gives (-2 + 0.4)
        // × 25 = -40 px.
        return StepsToPixels(GetVerticalClefStaffLineOffsetFromCenterInStep(clef.Line) + norfolkClefOffset);
    }

    /// <summary>
    /// Sets the horizontal offset in points of the given rect transform.
    /// </summary>
    /// <param name="transform">Transform.</param>
    /// <param name="newOffset">New offset.</param>
    void SetRectTransformHorizontalOffset(RectTransform transform, float newOffset)
    {
        Vector2 pos = transform.offsetMin;
        pos.x = newOffset;
        transform.offsetMin = pos;
        pos = transform.offsetMax;
        pos.x = newOffset;
        transform.offsetMax = pos;
    }

    /// <summary>Get the current key signature "fifths".</summary>
    public int? PreviouslySetKeySignatureFifths { get; private set; }

    /// <summary>
    /// The cache is cleared first, otherwise SetKeySignature would see the same fifths as unchanged
    /// and skip rebuilding at the new size.
    /// </summary>
    void ForceUpdateKeySignature()
    {
        if (!PreviouslySetKeySignatureFifths.HasValue)
            return;

        var tempFifths = PreviouslySetKeySignatureFifths.Value;
        PreviouslySetKeySignatureFifths = null;

        SetKeySignature(tempFifths);
    }

    void UpdateAllFontSizes()
    {
        clefLabel.fontSize = MusicFontSize;
        timeSignatureNumerator.fontSize = MusicFontSize;
        timeSignatureDenominator.fontSize = MusicFontSize;
        keySignatureAccidentalPrototype.GetComponent<Text>().fontSize = MusicFontSize;
        // The staff name uses 70% of the note name size, e.g. 50 becomes 35.
        staffNameLabel.fontSize = Mathf.RoundToInt(NoteNameFontSize * 0.7f);
    }

    #region Controls scrolling functionality, including the various cursors and the scrolling staff.
    /// <summary>
    /// The target cursor offset in pixels.
    /// </summary>
    public float TargetCursorOffsetPixels { get; private set; }

    /// <summary>
    /// Applies the cursor position update. 
    /// Re-evaluates where the cursor should be positioned at.
    /// The cursor is positioned so that it will reach its target position at halfway to first note.
    /// </summary>
    public void ApplyCursorPositionUpdate()
    {
		// Offset is a fraction of screen width: -0.2 by default, 0 for piano, -0.115 with tab and
		// staff. On a 1920 px screen that is -384, 0 and -221 px.
		double targetOffset = -0.200;

		if (ProfileManager.CurrentInstrument == Instrument.Piano)
		{
			// For Piano, the tip of the cursor needs to be about in the middle
			targetOffset = 0.000;
		}
		else if (NotationManager.Instance.CurrentVisibleNotations == NotationManager.VisibleNotations.TabAndStaff)
		{
			//Cursor position tweak to line up with three bars in all playthrough callouts
			targetOffset = -0.115f;
		}

		TargetCursorOffsetPixels = (float)Math.Round(Screen.width * targetOffset);
    }

    /// <summary>
    /// Seeks the cursor position in pixels relative to start of the Staff row. 
    /// If x is 0, cursor is put at the beginning of the staff. 
    /// If it is negative, will go offscreen at left hand side.
    /// </summary>
    /// <param name="xOffsetInPixels">X offset in pixels.</param>
    public void SeekCursorPositionInPixels(float xOffsetInPixels)
    {
        // Only x follows the argument; y and z are reset to zero.
        cursorRoot.localPosition = new Vector3(xOffsetInPixels, 0, 0);
    }

    /// <summary>
    /// Seeks the staff background position in pixels. 
    /// </summary>
    /// <param name="xOffsetInPixels">X offset in pixels.</param>
    public void SeekStaffBackgroundInPixels(float xOffsetInPixels)
    {
        staffBackgroundContentTransform.SetAnchoredX(xOffsetInPixels);
        // Both move together so foreground content stays aligned with the staff background.
        staffForeGroundContentTransform.SetAnchoredX(xOffsetInPixels);
    }

    #endregion

    /// <summary>
    /// Sets the name of the staff. Useful for "Right hand", "Left hand" etc.
    /// Just places the text of the label.
    /// </summary>
    /// <param name="name">Name.</param>
    public void SetStaffNameLabel(string name)
    {
        staffNameLabel.text = name;
    }

    #region New clef, key signature and other basic staff visuals support 

    /// <summary>
    /// Sets the clef.
    /// </summary>
    /// <param name="clef">Clef.</param>
    public void SetClef(Clef clef)
    {
        // An equal clef returns at once without touching the label or position.
        if (lastSetClef != null && lastSetClef.Equals(clef))
        {
            return;
        }

        // The caller's clef is what gets stored, so the next Equals check compares against what
        // callers pass, not the substitute.
        Clef originalClef = clef;

        // Patch guitar pitches in temporarily, since we
        // use different clefs to notate the guitar as 
        // all possible notes need to be visible on a staff.
        var guitarTrebleClef = Clef.CreateGuitarTrebleClef();
        var guitarBassClef = Clef.CreateBassGuitarClef();

        // Guitar and bass guitar clefs become plain treble and bass only for the center pitch and
        // glyph, and only when the current instrument matches.
        if (ProfileManager.CurrentInstrument == Instrument.Guitar && clef.Equals(guitarTrebleClef))
        {
            clef = Clef.CreateTrebleClef();
        }
        else if (ProfileManager.CurrentInstrument == Instrument.Bass && clef.Equals(guitarBassClef))
        {
            clef = Clef.CreateBassClef();
        }

        CenterStaffLinePitch = clef.GetStaffCenterLinePitch();
        clefLabel.text = MusicalScoreGlyphs.GetClefGlyph(clef.Sign);

        lastSetClef = originalClef;

        // Positioned from lastSetClef, so the original clef's line is used.
        UpdateClefPosition();

        // Accidental positions depend on the clef and centre pitch.
        ForceUpdateKeySignature();
    }

    /// <summary>
    /// The pitch of the staff is also the pitch of the trumpet
    /// when all levers are up.
    /// </summary>
    /// <value>The center line pitch.</value>
    public Pitch CenterStaffLinePitch { get; private set; }

    /// <summary>
    /// Sets the key signature visuals.
    /// No effect on trumpets.
    /// </summary>
    /// <param name="numberOfFifths">Number of fifths.</param>
    public void SetKeySignature(int numberOfFifths)
    {
        // Avoid doing anything if the key signature is the same as last time.
        if (PreviouslySetKeySignatureFifths == numberOfFifths)
            return;

        // Plan of action: Destroy old   clone new accidentals from prototype.



        bool areSharps = KeySignature.UseSharps(numberOfFifths);
        // The count is numberOfFifths for sharps and its negation for flats.
        Step[] keySignatureSteps = areSharps ? Utilities.KeySignatureSharps : Utilities.KeySignatureFlats;
        var numberOfKeySignatureAccidentals = areSharps ? numberOfFifths : -numberOfFifths;

        // Too many accidentals logs a warning and leaves the previous accidentals and the cached
        // fifths untouched.
        if (numberOfKeySignatureAccidentals > keySignatureSteps.Length)
        {
            Debug.LogWarning("Unsupported number of fifths (for visuals) for a key signature = " + numberOfFifths);
            return;
        }

        // Destroy previous accidentals
        for (int i = 0; i < keySignatureAccidentals.Count; i++)
        {
            // All old clones are destroyed and the list cleared, so each call leaves only the new
            // set; Destroy takes effect at the end of the frame.
            Destroy(keySignatureAccidentals[i].gameObject);
        }

        keySignatureAccidentals.Clear();

        var accidentalType = areSharps ? AccidentalValue.Sharp : AccidentalValue.Flat;
        // Anchored at the parent's left middle; equal offsetMin and offsetMax make each accidental
        // a zero-size rect placed by its offset.
        var anchorsForHorizontal = new Vector2(0, 0.5f);
        Vector2 currentOffset = new Vector2(0, 0);
        // The first accidental sits eight steps from the left and each next one two steps further;
        // three sharps at 25 px per step land at 200, 250 and 300 px.
        currentOffset.x = StepsToPixels(8);
        currentOffset.y = norfolkNoteHeadPixelOffset;

        // Iterate over all accidentals
        for (int i = 0; i < numberOfKeySignatureAccidentals; i++)
        {
            GameObject accidentalObject = (GameObject)Instantiate(keySignatureAccidentalPrototype);
            accidentalObject.transform.SetParent(keySignatureAccidentalPrototype.transform.parent);
            accidentalObject.transform.localScale = Vector3.one;
            accidentalObject.transform.localPosition = Vector3.zero;

            var text = accidentalObject.GetComponent<Text>();
            keySignatureAccidentals.Add(text);
            text.text = MusicalScoreGlyphs.GetAccidentalGlyph(accidentalType);
            text.fontSize = MusicFontSize;

            // Reads lastSetClef.Sign, so SetClef must have run first; with zero accidentals it is
            // never called.
            var pitch = FindPitchForKeySignatureAccidental(keySignatureSteps[i], areSharps);

            accidentalObject.name = "Acc" + keySignatureSteps[i].ToString();
            RectTransform rectTransform = accidentalObject.GetComponent<RectTransform>();
            float verticalPosition = GetNoteHeadVerticalPosition(pitch);

            rectTransform.anchorMin = anchorsForHorizontal;
            rectTransform.anchorMax = anchorsForHorizontal;
            currentOffset.y = verticalPosition;
            rectTransform.offsetMin = currentOffset;
            rectTransform.offsetMax = currentOffset;

            currentOffset.x += StepsToPixels(2);

            accidentalObject.SetActive(true);
        }

        // The time signature goes where the next accidental would be: 350 px after three sharps at
        // 25 px per step, or 200 px with none.
        UpdateTimeSignaturePosition(currentOffset.x);
        // Cached only after a successful rebuild.
        PreviouslySetKeySignatureFifths = numberOfFifths;
    }

    /// <summary>
    /// Updates the time signature position.
    /// </summary>
    /// <param name="timeSignatureOffset">Time signature offset.</param>
    void UpdateTimeSignaturePosition(float timeSignatureOffset)
    {
        // Numerator three steps above center, denominator one below; the staff name six above,
        // past the top line at four.
        float numeratorYPos = StepsToPixels(3);
        timeSignatureNumerator.GetComponent<RectTransform>().localPosition = new Vector3(timeSignatureOffset, numeratorYPos);
        float denominatorYPos = StepsToPixels(-1);
        timeSignatureDenominator.GetComponent<RectTransform>().localPosition = new Vector3(timeSignatureOffset, denominatorYPos);
        staffNameLabel.GetComponent<RectTransform>().localPosition = new Vector3(timeSignatureOffset, StepsToPixels(6));
    }

    /// <summary>
    /// Starts at octave 5 and lowers one octave at a time until the pitch is at most testWithLower
    /// steps above the center line. An octave is seven steps, so a lowered pitch ends between
    /// testWithLower - 6 and testWithLower. Other clef signs use 0.
    /// </summary>
    Pitch FindPitchForKeySignatureAccidental(Step step, bool sharps)
    {
        int testWithLower = 0;

        if (sharps)
        {
            if (lastSetClef.Sign == ClefSign.G)
            {
                testWithLower = 5;
            }
            else if (lastSetClef.Sign == ClefSign.F)
            {
                testWithLower = 3;
            }
        }
        else
        {
            if (lastSetClef.Sign == ClefSign.G)
            {
                testWithLower = 3;
            }
            else if (lastSetClef.Sign == ClefSign.F)
            {
                testWithLower = 1;
            }
        }

        Pitch location = new Pitch(step, 5, 0);
        int stepDifference = location.StepDifferenceTo(CenterStaffLinePitch);

        while (stepDifference > testWithLower)
        {
            location.Octave = location.Octave - 1;
            stepDifference = location.StepDifferenceTo(CenterStaffLinePitch);
        }

        return location;

    }
    #endregion

    #region Pitch position calculations
    /// <summary>
    /// Gets the vertical clef offset from staff center line in steps.
    /// </summary>
    /// <returns>The vertical clef offset in steps. </returns>
    /// <param name="line">Line.</param>
    static float GetVerticalClefStaffLineOffsetFromCenterInStep(int line)
    {
        // Line 3 is the middle of five and lines are two steps apart, so line 1 is -4 steps and
        // line 5 is +4.
        float result = (float)(line - 3) * 2.0f;

        return result;
    }

    #region Cursor drawing

    /// <summary>
    /// Sets the visibility of the cursor ball.
    /// </summary>
    /// <param name="visible">if true will be visible, otherwise false.</param>
    public void SetBallVisible(bool visible)
    {
        cursorBall.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Sets the visibility of the cursor line.
    /// </summary>
    /// <param name="visible">if true will be visible, otherwise false.</param>
    public void SetCursorLineVisible(bool visible)
    {
        cursorLine.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Sets the position of the cursor ball.
    /// </summary>
    /// <param name="ballPosition">Ball position.</param>
    public void SetBallPosition(Vector3 ballPosition)
    {
        cursorBall.localPosition = ballPosition;
    }
    #endregion

    /// <summary>
    /// Gets the vertical position of the desired note's note head.
    /// </summary>
    /// <returns>The note head vertical position in actual coordinates, including the norfolk offset for note head relative to note value position.</returns>
    /// <param name="note">Note.</param>
    public float GetNoteHeadVerticalPosition(Note note)
    {
        // The note head glyph is drawn offset from the pitch position by
        // norfolkNoteHeadPixelOffset.
        return GetPitchVerticalPosition(note) + norfolkNoteHeadPixelOffset;
    }

    /// <summary>
    /// Gets the note head vertical position.
    /// </summary>
    /// <returns>The note head vertical position.</returns>
    /// <param name="pitch">Pitch.</param>
    public float GetNoteHeadVerticalPosition(Pitch pitch)
    {
        return GetPitchVerticalPosition(pitch) + norfolkNoteHeadPixelOffset;
    }

    /// <summary>
    /// A step is one line or space position; adjacent lines are two steps apart.
    /// </summary>
    public float StepsToPixels(float staffSteps)
    {
        return staffSteps * VerticalPixelsPerStep;
    }

    public float GetPitchVerticalPosition(Pitch pitch)
    {
        // Positive above the center line, negative below.
        int lineDifference = pitch.StepDifferenceTo(CenterStaffLinePitch);
        return StepsToPixels(lineDifference);
    }

    public float GetPitchVerticalPosition(Note note)
    {
        var stepsFromCenterLine = note.GetPitchStepsFromStaffCenterLine();

        // Notes with no step value are placed on the center line.
        if (!stepsFromCenterLine.HasValue)
            return 0.0f;

        return StepsToPixels(stepsFromCenterLine.Value);
    }

    /// <summary>
    /// Gets the vertical position of the center of a rest, 
    /// given the center line as zero. Upper direction is
    /// positive and lower one negative.
    /// </summary>
    public float GetRestVerticalPosition()
    {
        // Performs a hard-coded offset thing.
        return StepsToPixels(0.9f);
    }

    #endregion
}
