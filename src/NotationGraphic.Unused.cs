/*
 * Maps notes, rests, flags, accidentals, clefs and octave shifts to glyph strings, and provides a
 * pooled UI element that shows either text or a sprite. NotationGraphicPool hands out
 * NotationGraphic instances. It reuses an unused one under the same parent or creates a new
 * GameObject, then marks it used. Callers tag a graphic through RenderedObject so that
 * FindAndActOnGraphics can later reach every graphic drawn for a given object. A graphic defined
 * as a note block also owns a masked child filler image. SetNoteFillerParameters starts the
 * filler, Update advances it each frame from the cursor position mapper, and between 40% and 80%
 * of the block width the block's own colour crossfades toward the success colour. Colour changes
 * go straight to the Graphic, or through a ColorUpdater component when fading is enabled.
 */
using System;
using System.Collections.Generic;
using MusicXMLUtils.Structure;
using UnityEngine;
using UnityEngine.UI;
using MusicScore;
using Note = MusicScore.Note;
using OctaveShift = MusicScore.OctaveShift;
using Clef = MusicXMLUtils.Structure.Clef;

/// <summary>
/// Stateless lookups: each result depends only on the enum values passed in, and is a short glyph
/// string, an empty string, or null in the octave-clef case.
/// </summary>
public static class NotationSymbols
{
    public static string GetNoteSymbol(Note note)
    {
        NoteTypeValue graphicNoteType = note.GraphicDuration.GraphicNoteType;
        StemValue? noteStem = note.NoteStem;
        // The stem counts as up only when NoteStem has a value and that value is Up; a null stem
        // or any other value selects the second variant, so a quarter with no stem gives "Q".
        return GetNoteSymbol(graphicNoteType, noteStem.GetValueOrDefault() == StemValue.Up &&
                                              noteStem.HasValue);
    }

    /// <summary>
    /// Only whole through sixteenth durations have a glyph here; 32nd and shorter fall through to
    /// an empty string, and a whole note ignores the stem flag.
    /// </summary>
    public static string GetNoteSymbol(NoteTypeValue noteTypeValue, bool noteStemIsUp)
    {
        switch (noteTypeValue)
        {
            case NoteTypeValue.Whole:
                return "w";
            case NoteTypeValue.Half:
                if (noteStemIsUp)
                {
                    return "h";
                }

                return "H";
            case NoteTypeValue.Quarter:
                if (noteStemIsUp)
                {
                    return "q";
                }

                return "Q";
            case NoteTypeValue.Eighth:
                if (noteStemIsUp)
                {
                    return "e";
                }

                return "E";
            case NoteTypeValue.N_16Th:
                if (noteStemIsUp)
                {
                    return "x";
                }

                return "X";
        }

        return string.Empty;
    }

    /// <summary>
    /// Whole and half notes have their own head; every other value, including 32nd and 64th, gets
    /// the same filled head.
    /// </summary>
    public static string GetNoteHeadSymbol(NoteTypeValue noteTypeValue)
    {
        switch (noteTypeValue)
        {
            case NoteTypeValue.Whole:
                return "w";
            case NoteTypeValue.Half:
                return "˙";
        }

        return "œ";
    }

    public static string GetNoteOrRestSymbol(Note note)
    {
        // A full-measure rest is drawn with the whole-rest glyph whatever its graphic duration;
        // Rest must also be true, so FullMeasureRest alone on a non-rest still yields a note
        // glyph.
        if (note.Rest && note.FullMeasureRest)
        {
            return GetRestSymbol(NoteTypeValue.Whole);
        }

        return note.Rest ? GetRestSymbol(note.GraphicDuration.GraphicNoteType) : GetNoteSymbol(note);
    }

    public static string GetFlagSymbol(Note note)
    {
        NoteTypeValue graphicNoteType = note.GraphicDuration.GraphicNoteType;
        StemValue? noteStem = note.NoteStem;
        return GetFlagSymbol(graphicNoteType, noteStem.GetValueOrDefault() == StemValue.Up && noteStem.HasValue);
    }

    /// <summary>
    /// Only eighths and sixteenths have a flag, chosen by stem direction; every other duration
    /// returns an empty string.
    /// </summary>
    public static string GetFlagSymbol(NoteTypeValue noteTypeValue, bool noteStemIsUp)
    {
        switch (noteTypeValue)
        {
            case NoteTypeValue.Eighth:
                if (noteStemIsUp)
                {
                    return "j";
                }

                return "J";
            case NoteTypeValue.N_16Th:
                if (noteStemIsUp)
                {
                    return "r";
                }

                return "R";
        }

        return string.Empty;
    }

    public static string GetNoteHeadOrRestSymbol(Note note)
    {
        if (note.Rest && note.FullMeasureRest)
        {
            return GetRestSymbol(NoteTypeValue.Whole);
        }

        // For a non-rest this goes through GetNoteHeadSymbol, which depends on duration only and
        // ignores stem direction.
        return note.Rest ? GetRestSymbol(note.GraphicDuration.GraphicNoteType) : GetNoteHeadSymbol(note.GraphicDuration.GraphicNoteType);
    }

    /// <summary>
    /// Any accidental other than these five returns an empty string.
    /// </summary>
    public static string GetAccidentalSymbol(AccidentalValue accidental)
    {
        switch (accidental)
        {
            case AccidentalValue.Flat:
                return "b";
            case AccidentalValue.Sharp:
                return "#";
            case AccidentalValue.Natural:
                return "n";
            case AccidentalValue.DoubleSharp:
                return "‹";
            case AccidentalValue.FlatFlat:
                return "∫";
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns a fixed value per accidental: -2.1 for sharp and flat, -1.8 for natural, and -2 for
    /// every other value, including those GetAccidentalSymbol has no glyph for.
    /// </summary>
    public static float GetAccidentalOffset(AccidentalValue accidental)
    {
        switch (accidental)
        {
            case AccidentalValue.Sharp:
            case AccidentalValue.Flat:
                return -2.1f;
            case AccidentalValue.Natural:
                return -1.8f;
        }

        return -2f;
    }

    public static string GetRestSymbol(NoteTypeValue noteTypeValue)
    {
        switch (noteTypeValue)
        {
            case NoteTypeValue.Whole:
                return "∑";
            case NoteTypeValue.Half:
                return "Ó";
            case NoteTypeValue.Quarter:
                return "Œ";
            case NoteTypeValue.Eighth:
                return "‰";
            case NoteTypeValue.N_16Th:
                return "≈";
            case NoteTypeValue.N_32Nd:
                return "®";
            case NoteTypeValue.N_64Th:
                return "Ù";
            // Durations outside whole to 64th log a warning and return an empty string instead of
            // throwing.
            default:
                Debug.LogWarning("Unknown note graphic type " + noteTypeValue);
                return string.Empty;
        }
    }

    public static string GetClefSymbol(ClefSign clefSign)
    {
        switch (clefSign)
        {
            case ClefSign.G:
                return "&";
            case ClefSign.F:
                return "?";
            case ClefSign.C:
                return "B";
        }

        return string.Empty;
    }

    /// <summary>
    /// Chooses by OctaveChange first, then by sign. Only 0 and -1 have a C-clef glyph; for -2, 1
    /// and 2 a C clef returns empty. Any OctaveChange outside -2..2 returns null rather than empty,
    /// so the result may be null.
    /// </summary>
    public static string GetOctaveClefSymbol(Clef clef)
    {
        if (clef.OctaveChange == 0)
        {
            switch (clef.Sign)
            {
                case ClefSign.G:
                    return "!";
                case ClefSign.F:
                    return "3";
                case ClefSign.C:
                    return ";";
                default:
                    return string.Empty;
            }
        }
        else if (clef.OctaveChange == -1)
        {
            switch (clef.Sign)
            {
                case ClefSign.G:
                    return "#";
                case ClefSign.F:
                    return "5";
                case ClefSign.C:
                    return ".";
                default:
                    return string.Empty;
            }
        }
        else if (clef.OctaveChange == -2)
        {
            switch (clef.Sign)
            {
                case ClefSign.G:
                    return "\"";
                case ClefSign.F:
                    return "4";
                default:
                    return string.Empty;
            }
        }
        else if (clef.OctaveChange == 1)
        {
            switch (clef.Sign)
            {
                case ClefSign.G:
                    return "$";
                case ClefSign.F:
                    return "6";
                default:
                    return string.Empty;
            }
        }
        else if (clef.OctaveChange == 2)
        {
            switch (clef.Sign)
            {
                case ClefSign.G:
                    return "%";
                case ClefSign.F:
                    return "7";
                default:
                    return string.Empty;
            }
        }

        return null;
    }

    /// <summary>
    /// Up and Down throw NotImplementedException for any amount other than 8 or 15; any other type
    /// returns an empty string without looking at the amount.
    /// </summary>
    public static string GetOctaveShiftSymbol(OctaveShift octaveShift)
    {
        if (octaveShift.Type == OctaveShiftType.Up)
        {
            switch (octaveShift.Amount)
            {
                case OctaveShiftAmount.Octave_8:
                    return "C";
                case OctaveShiftAmount.Octave_15:
                    return "G";
                default:
                    throw new NotImplementedException("OctaveShiftAmount " + octaveShift.Amount +
                                                      " not implemented");
            }
        }

        if (octaveShift.Type == OctaveShiftType.Down)
        {
            switch (octaveShift.Amount)
            {
                case OctaveShiftAmount.Octave_8:
                    return "B";
                case OctaveShiftAmount.Octave_15:
                    return "F";
                default:
                    throw new NotImplementedException("OctaveShiftAmount " + octaveShift.Amount +
                                                      " not implemented");
            }
        }

        return string.Empty;
    }
}

/// <summary>
/// Awake adds the RectTransform, CanvasRenderer, Mask, filler child and ColorUpdater; the visible
/// Graphic is added lazily by the first SetToText or SetToImage call.
/// </summary>
public class NotationGraphic : MonoBehaviour, IColorSettable
{
    /// <summary>
    /// Same alpha and offset that HasOutline gives the outline it creates.
    /// </summary>
    private const float outlineColorAlpha = 0.101960786f;
    private const float outlineEffectDistance = 0.5f;
    /// <summary>
    /// Fractions of the block width where the crossfade starts and ends; SetNoteFillerParameters
    /// multiplies the width by these same values.
    /// </summary>
    private const float relativeCrossfadePointEnd = 0.8f;
    private const float relativeCrossfadePointStart = 0.4f;
    /// <summary>
    /// UpdateNoteFillerColor divides deltaTime by 0.15 s, which is this same span.
    /// </summary>
    private const float maxNoteFillerColorFadeTimeMs = 150f;
    public RectTransform rectTransform;
    public CanvasRenderer canvasRenderer;
    public Graphic graphic;
    private GameObject noteFillerGO;
    private RectTransform noteFillerRect;
    private Image noteFillerImage;
    private Mask noteMask;
    /// <summary>
    /// Set by the first SetNoteFillerParameters call; until then Update returns at once.
    /// </summary>
    private PlaybackTimeTo3DPositionMapper timeToCursorPositionMapper;
    private Color32 previouslySetColor;
    private Color32 startColor;
    private Color32 targetColor;
    private bool fillNoteGradually;
    private bool notePlaying;
    private bool isNoteBlock;
    /// <summary>
    /// Filler's right edge measured from the block's left edge, because CreateNoteFiller anchors
    /// the filler on the left and pivots it on its right side.
    /// </summary>
    private float noteFillerPosition;
    /// <summary>
    /// Fallback per-frame advance used when the measured cursor step is out of range; kept
    /// unchanged by calls that pass speedIsLocked.
    /// </summary>
    private float ballSpeedX;
    private float previousPlaybackPositionX;
    private float noteFillerColorFade;
    private float crossfadePointEnd;
    private float crossfadePointStart;
    /// <summary>
    /// Euler's number e, used to normalise the exponential crossfade curve to the range 0..1.
    /// </summary>
    private readonly float neper = Mathf.Exp(1f);
    private bool currentlyUsed;
    private ColorUpdater colorUpdater;
    private bool colorFadingEnabled;
    private Outline graphicOutline;
    private bool hasOutline;
    private Color defaultColor;

    public bool CurrentlyUsed
    {
        get => currentlyUsed;
        set
        {
            // Releasing a graphic also drops its RenderedObject, so DoesRepresentGraphic no longer
            // matches it.
            currentlyUsed = value;
            if (!currentlyUsed)
            {
                RenderedObject = null;
            }
        }
    }

    public bool ColorFadingEnabled
    {
        get => colorFadingEnabled;
        set
        {
            colorFadingEnabled = value;
            // Turning fading off also stops a fade in progress, leaving the graphic at whatever
            // colour it had reached.
            if (!colorFadingEnabled && colorUpdater.enabled)
            {
                colorUpdater.enabled = false;
            }
        }
    }

    public bool HasOutline
    {
        get => hasOutline;
        set
        {
            hasOutline = value;
            if (hasOutline)
            {
                // The outline is created once and afterwards only toggled; setting false disables
                // it but never removes it.
                if (graphicOutline == null)
                {
                    graphicOutline = gameObject.AddComponent<Outline>();
                    graphicOutline.effectDistance = new Vector2(0.5f, 0.5f);
                    var effectColor = Color.black;
                    effectColor.a = 0.101960786f;
                    graphicOutline.effectColor = effectColor;
                }

                graphicOutline.enabled = true;
            }
            else if (graphicOutline != null)
            {
                graphicOutline.enabled = false;
            }
        }
    }

    public void Update()
    {
        // Only note blocks that received SetNoteFillerParameters have a mapper, so every other
        // graphic returns here each frame.
        if (timeToCursorPositionMapper == null)
        {
            return;
        }

        if (fillNoteGradually)
        {
            // After SetMidiNoteOff the filler stops advancing and the block colour stops changing,
            // but the stored position is still applied and the filler colour fade keeps running.
            if (notePlaying)
            {
                noteFillerPosition = CalculateNoteFillerPosition();
                UpdateNoteColor();
            }

            RectTransformUtils.SetPositionX(noteFillerRect, noteFillerPosition);
            UpdateNoteFillerColor();
        }
    }

    private float CalculateNoteFillerPosition()
    {
        // Advances the filler by the distance the cursor moved since the previous frame, rather
        // than setting an absolute position.
        var playbackTime = LanleTor.DspEngine.GetInstance().CurrentPlaybackPositionInAir;
        var newPlaybackPositionX = timeToCursorPositionMapper.GetPosition(playbackTime);
        var ballSpeed = newPlaybackPositionX - previousPlaybackPositionX;
        previousPlaybackPositionX = newPlaybackPositionX;
        // A step above 100 or below 0, such as a jump or a move backwards, is replaced by
        // ballSpeedX. For example, previous 200 and new 203 adds 3, while new 150 adds ballSpeedX.
        ballSpeed = ballSpeed > 100f || ballSpeed < 0f ? ballSpeedX : ballSpeed;
        noteFillerPosition += ballSpeed;
        return noteFillerPosition;
    }

    private void UpdateNoteFillerColor()
    {
        // The fade factor goes from 0 to 1 over 0.15 s of frame time. At 60 fps each frame adds
        // about 0.111, so the filler reaches targetColor after nine frames.
        var noteFillerColorFadeSpeed = Time.deltaTime / 0.15f;
        noteFillerColorFade += noteFillerColorFadeSpeed;
        noteFillerColorFade = noteFillerColorFade > 1f ? 1f : noteFillerColorFade;
        noteFillerImage.color = Color32.Lerp(defaultColor, targetColor, noteFillerColorFade);
    }

    private void UpdateNoteColor()
    {
        if (noteFillerPosition >= crossfadePointStart && noteFillerPosition < crossfadePointEnd)
        {
            // Exponential ease: t = (pos - start) / (end - start) maps to (e^t - 1) / (e - 1),
            // which is 0 at start and 1 at end. For a block 100 wide (start 40, end 80) with the
            // filler at 60, t = 0.5 and the factor is about 0.38.
            var lerpModifier =
                (Mathf.Exp((noteFillerPosition - crossfadePointStart) / (crossfadePointEnd - crossfadePointStart)) -
                 1f) / (neper - 1f);
            lerpModifier = lerpModifier > 1f ? 1f : lerpModifier;
            var currentColor = Color32.Lerp(defaultColor, targetColor, lerpModifier);
            SetColor(currentColor);
            return;
        }

        // Past 80% the block fades to the success colour, the mask and filler are hidden, and
        // gradual filling ends, so Update skips all of this until SetNoteFillerParameters runs
        // again.
        if (noteFillerPosition >= crossfadePointEnd)
        {
            // FadeToColor does nothing when fading is disabled; in that case the block keeps the
            // last crossfaded colour.
            FadeToColor(SheetMusicColors.SuccessfullChordBlockColor, 6f);
            SetMaskState(false);
            fillNoteGradually = false;
        }
    }

    /// <summary>
    /// Score object this graphic currently draws; cleared when CurrentlyUsed is set to false.
    /// </summary>
    public object RenderedObject { get; set; }

    public bool DoesRepresentGraphic(object o)
    {
        if (RenderedObject == null || o == null)
        {
            return false;
        }

        // Matches by GetHashCode equality, not by reference; a null on either side never matches.
        return o.GetHashCode() == RenderedObject.GetHashCode();
    }

    public Note GetRepresentedNoteIfAny()
    {
        // Returns null when nothing is rendered or the object is not a Note.
        return RenderedObject as Note;
    }

    private void Awake()
    {
        // Runs when CreateGraphic adds the component. The filler child exists from here on, so
        // SetMaskState works before DefineAsNoteBlock, although the filler's RectTransform and
        // Image come later.
        rectTransform = gameObject.AddComponent<RectTransform>();
        canvasRenderer = gameObject.AddComponent<CanvasRenderer>();
        noteMask = gameObject.AddComponent<Mask>();
        noteFillerGO = new GameObject();
        noteFillerGO.transform.SetParent(gameObject.transform);
        colorUpdater = gameObject.AddComponent<ColorUpdater>();
        // Starts disabled. FadeToColor drives it and the ColorFadingEnabled setter switches it
        // off; this graphic registers itself as one of its targets.
        colorUpdater.enabled = false;
        colorUpdater.colorSettables.Add(this);
    }

    private void ResetRectTransform()
    {
        // Centres the graphic in its parent at the default 2 by 8 size; SetParent runs this on
        // every reuse, so layout left over from a previous use is cleared.
        rectTransform.localPosition = Vector3.zero;
        rectTransform.localScale = Vector3.one;
        rectTransform.localEulerAngles = Vector3.zero;
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        SetSize(new Vector2(2f, 8f));
    }

    public void SetDefaultColor(Color color)
    {
        // Only stores the colour; it takes effect through SetToDefaultColor, the filler fade and
        // the crossfade.
        defaultColor = color;
    }

    public void FadeToColor(Color color, float speed)
    {
        // Does nothing when fading is disabled; otherwise the updater gets the target and the
        // current graphic colour as its starting point.
        if (colorFadingEnabled)
        {
            colorUpdater.speed = speed;
            colorUpdater.UpdateColors(color, graphic.color);
        }
    }

    /// <summary>
    /// ResetGradualFiller returns early for graphics with no filler.
    /// </summary>
    public void SetToDefaultColor()
    {
        // The fade uses whatever speed the updater last had, for example 6 after a note block
        // completed.
        targetColor = defaultColor;
        if (colorFadingEnabled)
        {
            FadeToColor(defaultColor, colorUpdater.speed);
        }
        else
        {
            SetColor(defaultColor);
        }

        ResetGradualFiller();
    }

    private void ResetGradualFiller()
    {
        if (noteFillerRect == null || noteFillerImage == null)
        {
            return;
        }

        // At -1 the filler's right edge sits just left of the block, so none of it shows; the fade
        // factor restarts at 0.
        RectTransformUtils.SetPositionX(noteFillerRect, -1f);
        targetColor = defaultColor;
        noteFillerColorFade = 0f;
        fillNoteGradually = false;
        notePlaying = false;
        SetMaskState(false);
    }

    private void SetupNoteFiller()
    {
        if (noteFillerRect == null)
        {
            return;
        }

        // Copies the block's size at the moment of the call; it runs only from DefineAsNoteBlock.
        RectTransformUtils.SetWidth(noteFillerRect, RectTransformUtils.GetWidth(rectTransform));
        RectTransformUtils.SetHeight(noteFillerRect, RectTransformUtils.GetHeight(rectTransform));
    }

    public void SetColor(Color color)
    {
        graphic.color = color;
    }

    public void SetParent(Transform parent)
    {
        // Reparents only when the parent differs, but always resets the layout afterwards.
        if (rectTransform.parent != parent)
        {
            rectTransform.SetParent(parent);
        }

        ResetRectTransform();
    }

    public Text SetToText(Font font, int fontSize)
    {
        // The first call adds a Text component; the fonts and properties are applied again on
        // every reuse.
        var text = GetGraphic<Text>();
        SetDefaultTextProperties(text, font, fontSize);
        return text;
    }

    public void SetText(string text)
    {
        var nonGenericText = GetGraphic<Text>();
        nonGenericText.text = text;
    }

    public void SetX(float x)
    {
        var position = rectTransform.localPosition;
        position.x = x;
        rectTransform.localPosition = position;
    }

    public void SetY(float y)
    {
        var position = rectTransform.localPosition;
        position.y = y;
        rectTransform.localPosition = position;
    }

    public float GetY()
    {
        return rectTransform.localPosition.y;
    }

    public float GetX()
    {
        return rectTransform.localPosition.x;
    }

    public void SetHeight(float height)
    {
        RectTransformUtils.SetHeight(rectTransform, height);
    }

    public void DefineAsNoteBlock(bool noteBlock)
    {
        // Must be true before SetNoteFillerParameters, which returns early otherwise. Passing
        // false only clears the flag; an existing filler stays attached.
        isNoteBlock = noteBlock;
        if (isNoteBlock)
        {
            CreateNoteFiller();
            SetupNoteFiller();
        }
    }

    /// <summary>
    /// Starts gradual filling for one note. It clears any previous fill, shows the mask and filler,
    /// and places the crossfade points at 40% and 80% of the current block width. For example,
    /// width 50 gives 20 and 40.
    /// </summary>
    public void SetNoteFillerParameters(float actualSpeedX, float currentNoteFillerPosition, bool speedIsLocked,
        PlaybackTimeTo3DPositionMapper cursorPositionMapper, bool ballMovingForward, bool dspIsReady)
    {
        if (!isNoteBlock)
        {
            return;
        }

        ResetGradualFiller();
        SetMaskState(true);
        fillNoteGradually = true;
        noteFillerPosition = currentNoteFillerPosition;
        var notationBlockWidth = RectTransformUtils.GetWidth(rectTransform);
        crossfadePointEnd = notationBlockWidth * 0.8f;
        crossfadePointStart = notationBlockWidth * 0.4f;
        targetColor = SheetMusicColors.SuccessfullChordBlockColor;
        // With speedIsLocked the previous fallback speed is kept and actualSpeedX is ignored.
        ballSpeedX = speedIsLocked ? ballSpeedX : actualSpeedX;
        // The filler advances when the DSP is not ready yet or when the ball moves forward.
        notePlaying = !dspIsReady || ballMovingForward;
        // Only the first mapper is kept; mappers passed in later calls are ignored.
        if (timeToCursorPositionMapper == null)
        {
            timeToCursorPositionMapper = cursorPositionMapper;
        }
    }

    public void SetMidiNoteOff()
    {
        // The filler stays where it stopped until ResetGradualFiller or a later crossfade-end
        // hides it.
        notePlaying = false;
    }

    public void SetWidth(float width)
    {
        RectTransformUtils.SetWidth(rectTransform, width);
    }

    public void SetSize(Vector2 size)
    {
        rectTransform.sizeDelta = size;
    }

    public void SetPosition(float x, float y)
    {
        rectTransform.localPosition = new Vector3(x, y, 0f);
    }

    public void SetPosition(Vector2 position)
    {
        rectTransform.localPosition = position;
    }

    public void SetPivotY(float y)
    {
        RectTransformUtils.SetPivotY(rectTransform, y);
    }

    public void SetPivotX(float x)
    {
        RectTransformUtils.SetPivotX(rectTransform, x);
    }

    private void CreateNoteFiller()
    {
        // Each part is created only if missing, so repeated DefineAsNoteBlock calls reuse them.
        // The left-middle anchor with a right-side pivot makes x the filler's right edge.
        if (noteFillerRect == null)
        {
            noteFillerRect = noteFillerGO.AddComponent<RectTransform>();
            noteFillerRect.anchorMax = new Vector2(0f, 0.5f);
            noteFillerRect.anchorMin = new Vector2(0f, 0.5f);
            noteFillerRect.pivot = new Vector2(1f, 0.5f);
        }

        if (noteFillerImage == null)
        {
            noteFillerImage = noteFillerGO.AddComponent<Image>();
            noteFillerImage.sprite = noteFillerGO.GetComponentInParent<Image>().sprite;
            noteFillerImage.type = Image.Type.Sliced;
        }
    }

    /// <summary>
    /// A Mask clips child graphics to this object's Graphic; disabling it together with the filler
    /// child hides the filler entirely.
    /// </summary>
    public void SetMaskState(bool state)
    {
        noteMask.enabled = state;
        noteFillerGO.SetActive(state);
    }

    public Image SetToImage(Sprite sprite, Image.Type imageType)
    {
        var image = GetGraphic<Image>();
        image.sprite = sprite;
        // Type and fillCenter are written only when they differ from the current value.
        if (imageType != image.type)
        {
            image.type = imageType;
        }

        if (!image.fillCenter)
        {
            image.fillCenter = true;
        }

        return image;
    }

    public T GetGraphic<T>() where T : Graphic
    {
        // The first type requested fixes the component for the graphic's life; a later call with
        // another Graphic type gets null from the as cast. The pool keeps text and image graphics
        // in separate lists, so a reused graphic is asked for the same type.
        if (graphic == null)
        {
            graphic = gameObject.AddComponent<T>();
            graphic.raycastTarget = false;
        }

        return graphic as T;
    }

    private static Text SetDefaultTextProperties(Text notationText, Font font, int fontSize)
    {
        notationText.font = font;
        // Rich text is off, and both overflow modes let the text extend past the rect without
        // wrapping or clipping.
        notationText.supportRichText = false;
        notationText.fontSize = fontSize;
        notationText.alignment = TextAnchor.MiddleLeft;
        notationText.color = Color.black;
        notationText.verticalOverflow = VerticalWrapMode.Overflow;
        notationText.horizontalOverflow = HorizontalWrapMode.Overflow;
        notationText.fontStyle = FontStyle.Normal;
        return notationText;
    }

    /// <summary>
    /// Calls, including evaluation of their argument, are dropped unless the
    /// ENABLE_SHEET_MUSIC_GAMEOBJECT_NAMES symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_SHEET_MUSIC_GAMEOBJECT_NAMES")]
    public void SetName(string name)
    {
        gameObject.name = name;
    }
}

/// <summary>
/// Two separate pools, for text graphics and image graphics; a graphic never moves from one list to
/// the other.
/// </summary>
public class NotationGraphicPool
{
    /// <summary>
    /// Text graphics only; image graphics are kept in the list below.
    /// </summary>
    private readonly List<NotationGraphic> notationGraphics = new List<NotationGraphic>();
    private readonly List<NotationGraphic> notationGraphicsImage = new List<NotationGraphic>();

    public NotationGraphic GetTextGraphic(Transform parent, Font font, int fontSize)
    {
        var notationGraphic = GetUnusedGraphic(notationGraphics, parent);
        notationGraphic.SetToText(font, fontSize);
        return notationGraphic;
    }

    public NotationGraphic GetImageGraphic(Transform parent, Sprite sprite, Image.Type imageType)
    {
        var notationGraphic = GetUnusedGraphic(notationGraphicsImage, parent);
        notationGraphic.SetToImage(sprite, imageType);
        // A reused image may have been a note block, so its mask and filler are hidden here.
        notationGraphic.SetMaskState(false);
        return notationGraphic;
    }

    private static void FindAndAct(object o, IList<NotationGraphic> notationGraphicList, Action<NotationGraphic> act)
    {
        // Calls act on every matching graphic, not only the first; the count is read once, so
        // entries added during the loop are not visited.
        for (int i = 0, count = notationGraphicList.Count; i < count; i++)
        {
            var notationGraphic = notationGraphicList[i];
            if (notationGraphic.DoesRepresentGraphic(o))
            {
                act(notationGraphic);
            }
        }
    }

    public void FindAndActOnGraphics(object o, Action<NotationGraphic> act)
    {
        FindAndAct(o, notationGraphics, act);
        FindAndAct(o, notationGraphicsImage, act);
    }

    public void Clear()
    {
        // Only empties the lists; nothing here destroys the GameObjects, and graphics handed out
        // earlier are no longer found or reused.
        notationGraphics.Clear();
        notationGraphicsImage.Clear();
    }

    private static NotationGraphic GetUnusedGraphic(List<NotationGraphic> notationGraphicList, Transform parent)
    {
        var count = notationGraphicList.Count;
        NotationGraphic notationGraphic = null;
        for (var i = 0; i < count; i++)
        {
            var c = notationGraphicList[i];
            // Reuses only an unused graphic already under the requested parent. For example, with
            // one unused graphic under A, a request for B creates a new graphic and the list grows
            // to 2.
            if (c.CurrentlyUsed == false &&
                c.transform.parent == parent)
            {
                notationGraphic = c;
                break;
            }
        }

        if (notationGraphic == null)
        {
            notationGraphic = CreateGraphic();
            notationGraphicList.Add(notationGraphic);
        }

        // Marked used before reparenting; the caller returns it to the pool by setting
        // CurrentlyUsed to false.
        notationGraphic.CurrentlyUsed = true;
        notationGraphic.SetParent(parent);
        return notationGraphic;
    }

    private static NotationGraphic CreateGraphic()
    {
        // Adding NotationGraphic runs its Awake, which adds the remaining components and the
        // filler child.
        var gameObject = new GameObject();
        var notationGraphic = gameObject.AddComponent<NotationGraphic>();
        return notationGraphic;
    }
}
