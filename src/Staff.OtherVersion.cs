/*
 * A Unity UI component that lays out a five-line music staff in pixels and places its clef, key
 * signature, time signature, name label, cursor, fade-out bands and practice-loop overlays on it.
 * Vertical geometry rests on VerticalPixelsPerStep: SetStaffHeightRatioToScreen derives it from
 * the screen height, then UpdateVerticalPixelsPerStep recomputes the fonts, staff lines and clef
 * position and rebuilds the key signature. Pitches are placed by their step distance from
 * CenterStaffLinePitch, which SetClef sets, so a clef must be set before accidentals or notes are
 * positioned. Start waits for a background camera controller to tint the fade-outs and, behind a
 * feature flag, subscribes to timeline events that create the loop overlays lazily.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

using Zenject;

using MusicRepresentations;
using MusicXMLUtils.Structure;

using UniRx;


public class Staff : MonoBehaviour
{
	/// <summary>
	/// Multiplied by the pixels per tenth of a step to get MusicFontSize; at the default 10 px per
	/// step that factor is 1, so the font size is 76.
	/// </summary>
	private const float NorfolkFontSizeReference = 76.0f;
	/// <summary>
	/// Loop overlays are this many times the staff background height, so they reach well past the
	/// top and bottom lines.
	/// </summary>
	private const float LoopOverlayHeightFactor = 3f;

	/// <summary>
	/// Black at 40% opacity, used to dim the song outside the loop range.
	/// </summary>
	private static readonly Color LoopOverlayColor = new Color(0.0f, 0.0f, 0.0f, 0.4f);


	[SerializeField]
	private SheetMusicStaffRenderer stavesRenderer;
	[SerializeField]
	private Text timeSignatureNumerator;
	[SerializeField]
	private Text timeSignatureDenominator;
	[SerializeField]
	private Text clefLabel;
	[SerializeField]
	private Text staffNameLabel;
	[SerializeField]
	private GameObject keySignatureAccidentalPrototype;
	[SerializeField]
	private Sprite loopOverlaySprite;
	[SerializeField]
	private RectTransform cursorRoot;
	[SerializeField]
	private RectTransform cursorLine;
	[SerializeField]
	private RectTransform cursorBall;
    [SerializeField]
    private GameObject centerStaffLine;
    [SerializeField]
    private RectTransform staffLinesBackground;
    /// <summary>
    /// The five line objects built in Awake from centerStaffLine; index 2 is the prototype itself,
    /// and UpdateStaffBackground assigns their positions.
    /// </summary>
    private GameObject[] staffLines;
	[SerializeField]
	private RectTransform staffBeginningRoot;
	[SerializeField]
	private Transform staffBackgroundContentTransform;
	[SerializeField]
	private Transform staffForeGroundContentTransform;
	[SerializeField]
	private RectTransform notesFadeOutRect;
	/// <summary>
	/// Clones of notesFadeOutRect for above and below the staff, tinted with the background color
	/// by SetFadeOutColors.
	/// </summary>
	private RectTransform notesFadeOutUpper;
	private RectTransform notesFadeOutLower;

	/// <summary>
	/// Live accidental clones for the current key signature; SetKeySignature destroys them and
	/// builds new ones each time the fifths value changes.
	/// </summary>
	private List<Text> keySignatureAccidentals = new List<Text>(7);

	[SerializeField]
	private float norfolkNoteHeadPixelOffsetReference = 10f;
	private float norfolkNoteHeadPixelOffset = 0.0f;

	/// <summary>
	/// -1 marks that nothing is shown; SetTimeSignature compares against these to skip rewriting
	/// unchanged text.
	/// </summary>
	private int setTimeSignatureNumerator = -1;
	private int setTimeSignatureDenominator = -1;

	private ScoreMultiplierColorChanger backgroundColorChanger;

	/// <summary>
	/// The clef exactly as passed to SetClef, before any guitar substitution, so SetClef's equality
	/// check compares against what callers pass. Null until the first SetClef, and
	/// UpdateClefPosition does nothing while null.
	/// </summary>
	private Clef lastSetClef;

	private RectTransform staffRectTransform;

	/// <summary>
	/// Created lazily the first time the loop range marker is shown.
	/// </summary>
	private RectTransform loopRangeMarker;
	private RectTransform loopStartOverlay;
	private RectTransform loopEndOverlay;

    private BackingTrackState backingTrackState;
	private NotationState notationState;

	private GameObject scrollingStaffContent;

	public Transform ScrollingStaffContentTransform { get; private set; }
	/// <summary>
	/// Pixels per staff step (one line or one space); 10 until SetStaffHeightRatioToScreen sets it
	/// to an eighth of the staff height, because the five lines span 8 steps.
	/// </summary>
	public float VerticalPixelsPerStep { get; private set; }
	public Pitch CenterStaffLinePitch { get; private set; }
	/// <summary>
	/// Horizontal cursor offset set by ApplyCursorPositionUpdate as a fraction of the screen width.
	/// </summary>
	public float TargetCursorOffsetPixels { get; private set; }
	public int MusicFontSize { get; private set; }
	public int NoteNameFontSize { get; private set; }

    public RectTransform CursorLine 
	{
		get { return this.cursorLine; }
	}

    public GameObject CenterStaffLine
    {
		get { return this.centerStaffLine; }
    }

    public Text TimeSignatureNumerator 
	{
		get { return this.timeSignatureNumerator; }
	}

    public Text TimeSignatureDenominator
	{
		get { return this.timeSignatureDenominator; }
	}

    public float KeySignatureAccidentalAlpha
    {
        // The alpha lives on the prototype and is set on the accidentals already cloned too.
        get { return this.keySignatureAccidentalPrototype.GetComponent<Text>().color.a; }
        set
        {
            this.keySignatureAccidentalPrototype.GetComponent<Text>().SetColorAlpha(value);
            foreach (var a in this.keySignatureAccidentals)
                a.SetColorAlpha(value);
        }
    }

	private static float GetVerticalClefStaffLineOffsetFromCenterInStep(int clefLine)
    {
        return (clefLine - 3) * 2f;
    }

    /// <summary>
    /// The fade-out clones and scrolling root are made first, and VerticalPixelsPerStep gets a
    /// default of 10 so step-based geometry works before SetStaffHeightRatioToScreen runs.
    /// </summary>
    void Awake()
	{
		this.CreateContentFadeOutObjects();

		this.CreateScrollingContentRoot();

		this.VerticalPixelsPerStep = 10f;

		this.staffRectTransform = base.GetComponent<RectTransform>();

		this.CreateStaffLines();
    }

    /// <summary>
    /// Zenject injection; notationState is read by UpdateStaffBackground and
    /// ApplyCursorPositionUpdate, and backingTrackState by the loop overlay sizing, so those calls
    /// need this to have run.
    /// </summary>
    [Inject]
    public void Initialize(BackingTrackState backingTrackState, NotationState notationState)
    {
        this.backingTrackState = backingTrackState;
		this.notationState = notationState;
    }

    /// <summary>
    /// Coroutine: polls every 0.1 s until a BackgroundSceneCameraController exists, then follows
    /// its color changer and applies the current color at once so the fade-outs match before the
    /// first change event.
    /// </summary>
    IEnumerator Start()
	{
		// Wait until the background camera is instantiated.
		var backgroundCameraController = FindObjectOfType(typeof(BackgroundSceneCameraController)) as BackgroundSceneCameraController;
		while (backgroundCameraController == null)
		{
			yield return new WaitForSeconds(0.1f);
			backgroundCameraController = FindObjectOfType(typeof(BackgroundSceneCameraController)) as BackgroundSceneCameraController;
		}
		this.backgroundColorChanger = backgroundCameraController.multiplierColorChanger;
		this.backgroundColorChanger.CurrentColorChanged += UpdateFadeOutColors;
		this.UpdateFadeOutColors(this.backgroundColorChanger.CurrentColor);


		// The UniRx subscriptions end with this component through AddTo; the plain event handlers
		// are removed in OnDestroy instead.
		if (FeatureFlags.PracticeModeImprovements)
		{
			SongTimeLineUI.LoopRangeMarkerVisible.Subscribe(SetLoopRangeMarkerVisible).AddTo(this);
			SongTimeLineUI.LoopRangeMarkerTime.Subscribe(SetLoopRangeMarkerPosition).AddTo(this);
			SongTimeLineUI.LoopStartTimeChanged += ResizeLoopStartOverlay;
			SongTimeLineUI.LoopEndTimeChanged += ResizeLoopEndOverlay;
			MainGameplayController.OnPracticeModeEnabled += MainGameplayController_OnPracticeModeEnabled;
			NotationManager.OnNotationChanged += NotationManager_OnNotationChanged;
		}
	}

	void OnDestroy()
	{
		// backgroundColorChanger stays null if the object is destroyed while Start is still
		// waiting.
		if (this.backgroundColorChanger != null)
		{
			this.backgroundColorChanger.CurrentColorChanged -= UpdateFadeOutColors;
		}
		// Removed without a check, since removing a handler that was never added leaves a C# event
		// unchanged.
		SongTimeLineUI.LoopStartTimeChanged -= ResizeLoopStartOverlay;
		SongTimeLineUI.LoopEndTimeChanged -= ResizeLoopEndOverlay;

		MainGameplayController.OnPracticeModeEnabled -= MainGameplayController_OnPracticeModeEnabled;
		NotationManager.OnNotationChanged -= NotationManager_OnNotationChanged;
	}

	private void UpdateFadeOutColors(Color color)
	{
		SetFadeOutColors(color);
	}

	private void SetFadeOutColors(Color color)
	{
		this.notesFadeOutLower.GetComponent<Image>().color = color;
		this.notesFadeOutUpper.GetComponent<Image>().color = color;
	}


    /// <summary>
    /// Makes the upper and lower copies of notesFadeOutRect and copies its rect settings and pivot
    /// into them.
    /// </summary>
    private void CreateContentFadeOutObjects()
	{
		var upperGo = GameObject.Instantiate(this.notesFadeOutRect.gameObject);
		upperGo.name = this.notesFadeOutRect.gameObject.name + " - upper";
		this.notesFadeOutUpper = upperGo.GetComponent<RectTransform>();
		var lowerGo = GameObject.Instantiate(this.notesFadeOutRect.gameObject);
		lowerGo.name = this.notesFadeOutRect.gameObject.name + " - lower";
		this.notesFadeOutLower = lowerGo.GetComponent<RectTransform>();
		notesFadeOutUpper.CopyFrom(notesFadeOutRect, true);
		notesFadeOutLower.CopyFrom(notesFadeOutRect, true);
		this.notesFadeOutUpper.pivot = this.notesFadeOutRect.pivot;
		this.notesFadeOutUpper.SetYCenter(0.0f);
		this.notesFadeOutLower.pivot = this.notesFadeOutRect.pivot;
		this.notesFadeOutLower.SetYCenter(1.0f);

		// Moving both to the start of the sibling order makes Unity UI draw them beneath later
		// siblings.
		this.notesFadeOutUpper.transform.SetAsFirstSibling();
		this.notesFadeOutLower.transform.SetAsFirstSibling();
	}

    /// <summary>
    /// Public so the note content root can be rebuilt; any existing root is destroyed first, taking
    /// its children with it.
    /// </summary>
    public void CreateScrollingContentRoot()
    {
        if (this.scrollingStaffContent != null)
        {
            GameObject.Destroy(this.scrollingStaffContent);
        }

        this.scrollingStaffContent = new GameObject("NoteContentRoot");
		this.ScrollingStaffContentTransform = this.scrollingStaffContent.transform;
		this.ScrollingStaffContentTransform.parent = this.transform;
		this.ScrollingStaffContentTransform.localPosition = Vector3.zero;
		this.ScrollingStaffContentTransform.localScale = Vector3.one;

		// Keeps the foreground content drawn above the newly added scrolling root.
		this.staffForeGroundContentTransform.SetAsLastSibling();
    }

    /// <summary>
    /// Returns early once five lines exist, so repeated calls add nothing. The four extra lines are
    /// clones of centerStaffLine under the same parent.
    /// </summary>
    private void CreateStaffLines()
    {
        if (this.staffLines != null && this.staffLines.Length == 5)
        {
            return;
        }

        this.staffLines = new GameObject[5];
        for (int i = 0; i < 5; ++i)
        {
            if (i == 2)
            {
                // Reuse the existing prototype line as the center line.
                this.staffLines[i] = this.centerStaffLine;
            }
            else
            {
                GameObject staffLine = GameObject.Instantiate(this.centerStaffLine);
				
                staffLine.transform.SetParent(this.centerStaffLine.transform.parent);
                staffLine.transform.localPosition = Vector3.zero;
                staffLine.transform.localScale = Vector3.one;
				var staffLineRect = staffLine.GetComponent<RectTransform>();
				// Each clone is put directly after the center line, keeping all lines together in
				// draw order.
				staffLineRect.SetSiblingIndex(this.centerStaffLine.GetComponent<RectTransform>().GetSiblingIndex() + 1);
                this.staffLines[i] = staffLine;
            }
        }
    }

    // (float values are [0, 1] from the bottom of the screen)
    public void SetStaffHeightRatioToScreen(float staffMin, float staffMax, float contentFadeOutMin, float contentFadeOutMax)
    {
		// Screen fractions are scaled by the screen height. Example: height 1000, staffMin 0.4,
		// staffMax 0.6 gives staffSize 200 px, 25 px per step and staffCenter (0.5 - 0.5) * 1000 =
		// 0, so the staff sits at the middle.
		float totalSize = UnityEngine.Screen.height;

		float staffSize = (staffMax - staffMin) * totalSize;
		this.notesFadeOutRect.SetWidth(staffSize);
		this.VerticalPixelsPerStep = staffSize * 0.125f;

		float staffCenter = ((staffMin + staffMax) * 0.5f - 0.5f) * totalSize;
		this.staffRectTransform.localPosition = new Vector3(0.0f, staffCenter, 0.0f);
		this.staffBeginningRoot.localPosition = new Vector3(-0.5f * UnityEngine.Screen.width, 0f);

		// Must come after VerticalPixelsPerStep is set, since fonts, lines and clef are derived
		// from it.
		this.UpdateVerticalPixelsPerStep();
		this.ApplyCursorPositionUpdate();

		// The upper and lower bands cover the gap between the staff and the content limits;
		// contentFadeOutMax 0.7 with staffMax 0.6 on a 1000 px screen gives 100 px.
		float fadeOutMaxSize = (contentFadeOutMax - staffMax) * totalSize;
		this.notesFadeOutUpper.SetWidth(fadeOutMaxSize);

		float fadeOutMinSize = (staffMin - contentFadeOutMin) * totalSize;
		this.notesFadeOutLower.SetWidth(fadeOutMinSize);

		// blurWidth is three times the staff size in pixels; a 200 px staff gives 600 px for all
		// three fade-out rects.
		const float blurWidthSteps = 3f;
		float blurWidth = blurWidthSteps * staffSize;
		List<RectTransform> all = new List<RectTransform>() { this.notesFadeOutRect, this.notesFadeOutLower , this.notesFadeOutUpper};
		foreach (var rect in all)
		{
			rect.SetHeight(blurWidth);
		}
	}

    /// <summary>
    /// Returns true if either part changed, and rewrites text only for the part that changed.
    /// </summary>
    public bool SetTimeSignature(int numerator, int denominator)
    {
		var hasChange = false;
        if (numerator != this.setTimeSignatureNumerator)
        {
            this.timeSignatureNumerator.text = numerator.ToString();
            this.setTimeSignatureNumerator = numerator;
			hasChange = true;
		}
        if (denominator != this.setTimeSignatureDenominator)
        {
            this.timeSignatureDenominator.text = denominator.ToString();
            this.setTimeSignatureDenominator = denominator;
			hasChange = true;
		}

		return hasChange;
    }

    /// <summary>
    /// Resetting the stored values to -1 makes the next SetTimeSignature write its text even if the
    /// numbers match those shown earlier.
    /// </summary>
    public void ShowNoTimeSignature()
    {
        this.timeSignatureNumerator.text = string.Empty;
        this.timeSignatureDenominator.text = string.Empty;
        this.setTimeSignatureNumerator = -1;
        this.setTimeSignatureDenominator = -1;
	}

    /// <summary>
    /// Updates the staff background (staff lines). 
    /// </summary>
    public void UpdateStaffBackground()
    {
        // Lines go at -4, -2, 0, 2 and 4 steps from the center, each 0.2 steps thick but at least
        // 2 px. At 25 px per step the first line is at -100 px and 5 px thick.
        float lineY = this.StepsToPixels(-4); // the lowest line
		float lineHeight = StepsToPixels(0.2f);
		if (lineHeight < 2.0f)
		{
			lineHeight = 2.0f;
		}
        const float StaffWidth = 5000f; // just some large number to avoid seeing the end

        for (int i = 0; i < this.staffLines.Length; ++i)
        {
            RectTransform staffLine = this.staffLines[i].GetComponent<RectTransform>();

            staffLine.localPosition = new Vector3(0f, lineY);
            staffLine.sizeDelta = new Vector2(StaffWidth, lineHeight);
            lineY += this.StepsToPixels(2);
        }
		staffLinesBackground.SetWidth(StaffWidth);
		staffLinesBackground.SetHeight(this.StepsToPixels(8));

		// Show staff fade out only on the sheet music staff.
		bool notationVisible = notationState.CurrentVisibleNotations == NotationManager.VisibileNotations.Staff;
		// The fade-outs take the 8-step background height; the lower and upper ones sit at its
		// bottom and top edges.
		this.notesFadeOutRect.SetHeight(staffLinesBackground.GetHeight());
		this.notesFadeOutLower.SetYGrowWidth(-0.5f * staffLinesBackground.GetHeight());
		this.notesFadeOutUpper.SetYGrowWidth(0.5f * staffLinesBackground.GetHeight());
		this.notesFadeOutLower.gameObject.SetActive(notationVisible);
		this.notesFadeOutUpper.gameObject.SetActive(notationVisible);


		// Make sure the cursor line width has the same parity as the screen width
		// (to avoid it hopping by a half pixel when moved as it's resized by the camera).
		var halfStepPixels = this.StepsToPixels(0.5f);
		// Example: screen width 1920 is even, at 25 px per step half a step is 12.5, rounded up to
		// 13, which is odd and so becomes 14.
		int newWidth = Mathf.CeilToInt(halfStepPixels);
		bool isWidthEven = UnityEngine.Screen.width % 2 == 0;
		if (isWidthEven)
		{
			if (newWidth % 2 == 1)
			{
				newWidth++;
			}
		}
		else
		{
			if (newWidth % 2 == 0)
			{
				newWidth++;
			}
		}
		// The cursor line spans all 8 steps plus 2 px; the ball is 2 steps square.
		this.cursorLine.sizeDelta = new Vector2(newWidth, this.StepsToPixels(8) + 2.0f);

		this.cursorBall.sizeDelta = new Vector2(this.StepsToPixels(2), this.StepsToPixels(2));
    }

    /// <summary>
    /// Updates the vertical staff parameters. This call will also update the background and all
    /// text fonts.
    /// </summary>
    public void UpdateVerticalPixelsPerStep()
    {
		// stepPixels is the pixels in a tenth of a step, i.e. the scale against the 10 px
		// reference. At 25 px per step it is 2.5, giving MusicFontSize 190, a note head offset of
		// 25 px with the default reference, and NoteNameFontSize 50.
		var stepPixels = StepsToPixels(0.1f); // Note that both row height and step values are increased by the same multiplier.
		this.MusicFontSize = Mathf.RoundToInt((float)NorfolkFontSizeReference * stepPixels);
		norfolkNoteHeadPixelOffset = stepPixels * this.norfolkNoteHeadPixelOffsetReference;
		this.NoteNameFontSize = Mathf.RoundToInt(this.StepsToPixels(2));

        // Font size and note head offset are computed first because the key signature rebuild
        // below reads both.
        this.UpdateStaffBackground();

        this.UpdateAllFontSizes();

		this.UpdateClefPosition();

		this.ForceUpdateKeySignature();
    }

    private void UpdateClefPosition()
    {
		// Does nothing until SetClef has run; the clef sits 2 steps in from the left.
		if (lastSetClef != null)
		{
			float clefY = this.GetClefYOnStaff(lastSetClef);
			RectTransform clefRect = this.clefLabel.GetComponent<RectTransform>();
			clefRect.localPosition = new Vector3(this.StepsToPixels(2), clefY);
		}
    }

	public float GetClefYOnStaff(Clef clef, float offsetValue = 0.4f)
	{
		return StepsToPixels(Staff.GetVerticalClefStaffLineOffsetFromCenterInStep(clef.Line) + offsetValue);
	}

    private void ForceUpdateKeySignature()
    {
		// Clearing the stored fifths gets past SetKeySignature's unchanged-value check, forcing a
		// rebuild at the current scale and clef.
		if (this.PreviouslySetKeySignatureFifths is int setFifths)
		{
			// Force set the key signature again because the staff's vertical dimensions have changed.
			this.PreviouslySetKeySignatureFifths = null;
			this.SetKeySignature(setFifths);
		}
    }

    private void UpdateAllFontSizes()
    {
        this.clefLabel.fontSize = this.MusicFontSize;
        this.timeSignatureNumerator.fontSize = this.MusicFontSize;
        this.timeSignatureDenominator.fontSize = this.MusicFontSize;
        this.keySignatureAccidentalPrototype.GetComponent<Text>().fontSize = this.MusicFontSize;
        this.staffNameLabel.fontSize = Mathf.RoundToInt(0.7f * this.NoteNameFontSize);
    }

    public void ApplyCursorPositionUpdate()
    {
        // Fractions of the screen width: -0.2 by default, 0 for drums and -0.115 when tab and
        // staff are both shown; at width 1920 the default gives -384 px.
        double screenOffset = -0.2;
        if (ProfileManager.CurrentInstrument == Instrument.Drums)
        {
            screenOffset = 0;
        }
		else if (notationState.CurrentVisibleNotations == NotationManager.VisibileNotations.TabAndStaff)
		{
			screenOffset = -0.115f;
		}
		this.TargetCursorOffsetPixels = (float)Math.Round(Screen.width * screenOffset);
    }

    public void SeekCursorPositionInPixels(float position)
    {
        this.cursorRoot.localPosition = new Vector3(position, 0f, 0f);
    }

    public void SeekStaffBackgroundInPixels(float position)
    {
        this.staffBackgroundContentTransform.SetXPosition(position);
        this.staffForeGroundContentTransform.SetXPosition(position);
    }

    public void SetStaffNameLabel(string value)
    {
        this.staffNameLabel.text = value;
    }

    public void SetClef(Clef clef)
    {
		// The check uses the clef as passed, which is also what gets stored, so a repeated call
		// returns before any substitution.
		if (lastSetClef != null && lastSetClef.Equals(clef))
        {
            return;
        }

		var originalClef = clef;

		// For guitar use treble 8^down and Bass clefs instead
		Clef trebleClef = Clef.CreateGuitarTrebleClef();
		Clef bassClef = Clef.CreateBassGuitarClef();
        // For guitar and bass guitar, these specific clefs are drawn as the plain treble and bass
        // clefs, and the center pitch is taken from the drawn clef.
        if (ProfileManager.CurrentInstrument == Instrument.Guitar && clef.Equals(trebleClef))
        {
            clef = Clef.CreateTrebleClef();
        }
        else if (ProfileManager.CurrentInstrument == Instrument.BassGuitar && clef.Equals(bassClef))
        {
            clef = Clef.CreateBassClef();
        }

		this.CenterStaffLinePitch = clef.GetStaffCenterLinePitch();
        this.clefLabel.text = HelperMethods.GetEmptyGlyphStringForClef(clef);

		this.lastSetClef = originalClef;
		this.UpdateClefPosition();
		// Accidental octaves depend on the clef sign and the center pitch, so the key signature is
		// rebuilt.
		this.ForceUpdateKeySignature();
    }

	// "Fifths" value of the key signature (i.e. key's distance from C Major in perfect fifth intervals).
	public int? PreviouslySetKeySignatureFifths { get; private set; }

	public void SetKeySignature(int fifths)
	{
		// Positive fifths give sharps and negative give flats. When there are accidentals, SetClef
		// must have run first, since the octave lookup reads lastSetClef.
		if (this.PreviouslySetKeySignatureFifths == fifths)
		{
			return;
		}
		bool useFlats = MusicScore.KeySignature.UseSharps(fifths) == false;

		Step[] keySignature = useFlats ? MusicScore.Utilities.KeySignatureFlats : MusicScore.Utilities.KeySignatureSharps;
		int numberOfAccidentals = useFlats ? -fifths : fifths;
		// Counts beyond the table are rejected with a warning, leaving the previous accidentals
		// and stored fifths in place.
		if (numberOfAccidentals > keySignature.Length)
		{
			Debug.LogWarning("Unsupported number of fifths (for visuals) for a key signature = " + (int)fifths);
			return;
		}

		foreach (var a in this.keySignatureAccidentals)
		{
			GameObject.Destroy(a.gameObject);
		}
		this.keySignatureAccidentals.Clear();

		var accidentalText = useFlats ? AccidentalValue.Flat : AccidentalValue.Sharp;
		var accidentalOffset = new Vector2(0.0f, 0.5f);
		// The first accidental sits 8 steps right of its anchor and each next one 2 steps further;
		// at 25 px per step that is x = 200, 250, 300.
		var accidentalPixelOffset = new Vector2(StepsToPixels(8), norfolkNoteHeadPixelOffset);
		for (int i = 0; i < numberOfAccidentals; i++)
		{
			GameObject accidental = GameObject.Instantiate(this.keySignatureAccidentalPrototype);
			accidental.transform.SetParent(this.keySignatureAccidentalPrototype.transform.parent);
			accidental.transform.localScale = Vector3.one;
			accidental.transform.localPosition = Vector3.zero;
			Text accText = accidental.GetComponent<Text>();
			this.keySignatureAccidentals.Add(accText);
			accText.text = HelperMethods.GetEmptyGlyphStringForAccidental(accidentalText);
			accText.fontSize = this.MusicFontSize;

			// look at accidental and ClefLine to determine the value of octave to use
			Pitch p = FindPitchForKeySignatureAccidental(keySignature[i], !useFlats);
			accidental.name = "Acc" + keySignature[i].ToString();

			var accidentalRect = accidental.GetComponent<RectTransform>();
			var verticalPosition = GetNoteHeadVerticalPosition(p);
			accidentalRect.anchorMin = accidentalOffset;
			accidentalRect.anchorMax = accidentalOffset;
			accidentalPixelOffset.y = verticalPosition;
			accidentalRect.offsetMin = accidentalPixelOffset;
			accidentalRect.offsetMax = accidentalPixelOffset;
			accidentalPixelOffset.x += StepsToPixels(2);
			accidental.SetActive(true);
		}

		// The time signature and name label start where the accidentals end, so with no
		// accidentals they sit at 8 steps.
		this.UpdateTimeSignaturePosition(accidentalPixelOffset.x);

		// Stored only after a successful rebuild, so a rejected value is not remembered.
		this.PreviouslySetKeySignatureFifths = fifths;
	}

	private void UpdateTimeSignaturePosition(float xPosition)
	{
		// Numerator at 3 steps above the center, denominator at 1 step below, name label at 6
		// above.
		float numeratorPosY = StepsToPixels(3);
		var timeSigRect = this.timeSignatureNumerator.GetComponent<RectTransform>();
		timeSigRect.localPosition = new Vector3(xPosition, numeratorPosY);
		float denominatorPosY = StepsToPixels(-1);
		RectTransform denomTimeSigRect = this.timeSignatureDenominator.GetComponent<RectTransform>();
		denomTimeSigRect.localPosition = new Vector3(xPosition, denominatorPosY);
		RectTransform staffNameLabelRect = this.staffNameLabel.GetComponent<RectTransform>();
		staffNameLabelRect.localPosition = new Vector3(xPosition, StepsToPixels(6.0f));
	}

	/// <summary>
	/// Looks up the pitch for the key signature accidental given clef sign and the step. 
	/// </summary>
	/// <param name="step">The accidental step.</param>
	/// <param name="useSharps">Is this round of accidentals for a key signature using sharps or flats.</param>
	/// <returns></returns>
	private Pitch FindPitchForKeySignatureAccidental(Step step, bool useSharps)
	{
		// Limits for the accidental's step distance above the center line: sharps 5 on G clefs and
		// 3 on F clefs, flats 3 and 1, and 0 for any other sign.
		int octaveDistanceFromCenter = 0;
		if (useSharps)
		{
			if (lastSetClef.Sign == ClefSign.G)
			{
				octaveDistanceFromCenter = 5;
			}
			else if (lastSetClef.Sign == ClefSign.F)
			{
				octaveDistanceFromCenter = 3;
			}
		}
		else
		{
			if (lastSetClef.Sign == ClefSign.G)
			{
				octaveDistanceFromCenter = 3;
			}
			else if (lastSetClef.Sign == ClefSign.F)
			{
				octaveDistanceFromCenter = 1;
			}
		}

		// find the pitch number to cover this step in the key signature
		Pitch p = new Pitch(step, 5, 0);
		int diff = MusicScore.Utilities.GetStepDifferenceBetweenPitches(p, this.CenterStaffLinePitch);
		while (diff > octaveDistanceFromCenter)
		{
			p.Octave = p.Octave - 1;
			diff = MusicScore.Utilities.GetStepDifferenceBetweenPitches(p, this.CenterStaffLinePitch);
		}
		return p;
	}

    public void SetBallVisible(bool visible)
    {
        this.cursorBall.gameObject.SetActive(visible);
    }

    public void SetCursorLineVisible(bool visible)
    {
        this.cursorLine.gameObject.SetActive(visible);
    }

    // Should be called only after UpdateVerticalPixelsPerStep()
    public void SetBallPosition(Vector3 position)
    {
        this.cursorBall.localPosition = position;
    }

    // Should be called only after UpdateVerticalPixelsPerStep()
    public float GetNoteHeadVerticalPosition(MusicScore.Note note)
    {
		// Adds the note head glyph offset to the pitch's step position.
		return GetPitchVerticalPosition(note) + norfolkNoteHeadPixelOffset;
    }

	public float GetNoteHeadVerticalPosition(Pitch p)
	{
		return GetPitchVerticalPosition(p) + norfolkNoteHeadPixelOffset;
	}

    // Distance to the center of the staff, positive for up and negative for down
    public float StepsToPixels(float steps)
    {
        return steps * this.VerticalPixelsPerStep;
    }

	// Should be called only after UpdateVerticalPixelsPerStep()
	public float GetPitchVerticalPosition(Pitch p)
	{
		// Positive step counts lie above the center line, so the pixel value is positive upward.
		int steps = MusicScore.Utilities.GetStepDifferenceBetweenPitches(p, this.CenterStaffLinePitch);
		return StepsToPixels(steps);
	}

    // Should be called only after UpdateVerticalPixelsPerStep()
    public float GetPitchVerticalPosition(MusicScore.Note note)
    {
		int? stepsFromCenter = note.GetPitchStepsFromStaffCenterLine(); 
		// Notes with no step offset are placed on the center line.
		if (!stepsFromCenter.HasValue)
		{
			return 0;
		}
		return this.StepsToPixels(stepsFromCenter.Value);
    }

    public float GetRestVerticalPosition()
    {
        // Rests go 0.9 steps above the center.
        return this.StepsToPixels(0.9f);
    }

    private void SetLoopRangeMarkerVisible(bool visible)
    {
	    // The marker is an orange clone of the cursor line put on top; while it is visible the
	    // normal cursor is hidden.
	    if (visible && this.loopRangeMarker == null)
	    {
		    this.loopRangeMarker = Instantiate(this.cursorLine, this.transform);
		    this.loopRangeMarker.name = "LoopRangeMarker";
		    this.loopRangeMarker.GetComponent<Graphic>().color = Colors.Orange;
		    this.loopRangeMarker.SetAsLastSibling();
	    }

	    if (this.loopRangeMarker != null)
	    {
		    this.loopRangeMarker.SetHeight(this.cursorLine.GetHeight());
		    this.loopRangeMarker.gameObject.SetActive(visible);
	    }
        this.cursorRoot.gameObject.SetActive(!visible);
    }

    private void SetLoopRangeMarkerPosition(TimeSpan timestamp)
    {
	    if (this.loopRangeMarker == null)
	    {
		    return;
	    }

	    // X comes from the renderer's mapping from playback time to pixels.
	    float position = this.stavesRenderer.GetCameraPositionInPixelsForPlaybackTime(timestamp);
	    this.loopRangeMarker.SetXPosition(position);
	}
    
	private void ResizeLoopStartOverlay(TimeSpan endTime)
	{
		// The start overlay spans from song time zero to the given time, the loop start, dimming
		// everything before the loop.
		if (this.loopStartOverlay == null)
		{
			this.loopStartOverlay = InstantiateLoopOverlay("LoopStartOverlay", 0.0f);
		}
		this.loopStartOverlay.SetHeight(this.staffLinesBackground.GetHeight() * LoopOverlayHeightFactor);

		float startPosition = this.stavesRenderer.GetCameraPositionInPixelsForPlaybackTime(TimeSpan.Zero);
		this.loopStartOverlay.SetXPosition(startPosition);
		float endPosition = this.stavesRenderer.GetCameraPositionInPixelsForPlaybackTime(endTime);
		this.loopStartOverlay.SetWidth(endPosition - this.loopStartOverlay.anchoredPosition.x);
	}

	private void ResizeLoopEndOverlay(TimeSpan beginTime)
	{
		// The end overlay spans from the given time, the loop end, to the song length, dimming
		// everything after the loop.
		if (this.loopEndOverlay == null)
		{
			this.loopEndOverlay = InstantiateLoopOverlay("LoopEndOverlay", 1.0f);
		}
		this.loopEndOverlay.SetHeight(this.staffLinesBackground.GetHeight() * LoopOverlayHeightFactor);

		float endPosition = this.stavesRenderer.GetCameraPositionInPixelsForPlaybackTime(backingTrackState.SongLength);
		this.loopEndOverlay.SetXPosition(endPosition);
		float startPosition = this.stavesRenderer.GetCameraPositionInPixelsForPlaybackTime(beginTime);
		this.loopEndOverlay.SetWidth(this.loopEndOverlay.anchoredPosition.x - startPosition);
	}
	
	private RectTransform InstantiateLoopOverlay(string objectName, float pivot)
	{
		// A bare Image child that ignores raycasts; the sibling order is reset so overlays stay
		// under the foreground content and the marker.
		GameObject overlayObj = new GameObject(objectName);
		overlayObj.transform.SetParent(this.transform);
		overlayObj.transform.localPosition = Vector3.zero;
		overlayObj.transform.localScale = Vector3.one;
		RectTransform overlay = overlayObj.AddComponent<RectTransform>();
		overlay.SetYCenter(pivot);
		var image = overlayObj.AddComponent<Image>();
		image.color = LoopOverlayColor;
		image.sprite = this.loopOverlaySprite;
		image.raycastTarget = false; // prevent blocking player clicks
		this.ResetLoopOverlayIndexes();
		return overlay;
	}

	private void ResizeLoopOverlays(bool forceInit)
	{
		// With forceInit false only overlays that already exist are resized; true also creates
		// missing ones.
		if (this.loopStartOverlay != null || forceInit)
		{
			this.ResizeLoopStartOverlay(this.backingTrackState.LoopStartTime);
		}
		if (this.loopEndOverlay != null || forceInit)
		{
			this.ResizeLoopEndOverlay(this.backingTrackState.LoopEndTime);
		}
	}

	private void ResetLoopOverlayIndexes()
	{
		// Resulting draw order from bottom up: loop overlays, foreground content, then the loop
		// range marker.
		if (this.loopStartOverlay != null)
		{
			this.loopStartOverlay.SetAsLastSibling();
		}
		if (this.loopEndOverlay != null)
		{
			this.loopEndOverlay.SetAsLastSibling();
		}
		this.staffForeGroundContentTransform.SetAsLastSibling();
		// the loop range marker goes above everything else
		if (this.loopRangeMarker != null)
		{
			this.loopRangeMarker.SetAsLastSibling();
		}
	}

	private void NotationManager_OnNotationChanged()
	{
		// Existing overlays are measured again against the current background height and time
		// mapping, then reordered.
		this.ResizeLoopOverlays(false);
		this.ResetLoopOverlayIndexes();
	}

	private void MainGameplayController_OnPracticeModeEnabled(bool enabled)
	{
		// Only overlays that already exist are toggled; ones created later start active.
		if (this.loopStartOverlay != null)
		{
			this.loopStartOverlay.gameObject.SetActive(enabled);
		}
		if (this.loopEndOverlay != null)
		{
			this.loopEndOverlay.gameObject.SetActive(enabled);
		}
	}
}
