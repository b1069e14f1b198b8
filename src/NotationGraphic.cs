using UnityEngine;
using UnityEngine.UI;

using Zenject;
using UniRx;

using LanleTor;


/// <summary>
/// Pooled sheet-music element that becomes either a Text or an Image. A note block can also carry a
/// filler child that slides in under the note's own Mask to show how much of the note has passed
/// the cursor.
/// </summary>
public class NotationGraphic : MonoBehaviour, IColorSettable
{
    // Basic elements from which the others sit on top of (either as children or parents).
    public RectTransform rectTransform;
    public CanvasRenderer canvasRenderer;
    public Graphic graphic;
    GameObject                  noteFillerGO;
    RectTransform               noteFillerRect;
    Image                       noteFillerImage;
    Mask                        noteMask;
    PlaybackTimeTo3DPositionMapper timeToCursorPositionMapper;

    const float outlineColorAlpha                           = 0.101960786f; // The alpha value of black which is 10%  
    const float outlineEffectDistance                       = 0.5f;

    Color32 previouslySetColor;
    Color32 startColor;
    Color32 targetColor;

    bool fillNoteGradually                                  = false;
    bool notePlaying                                        = false;
    bool isNoteBlock                                        = false;

    float noteFillerPosition                                = 0;
    float ballSpeedX                                        = 0;
    float previousPlaybackPositionX                         = 0;
    float noteFillerColorFade                               = 0;
    float crossfadePointEnd                                 = 0;
    float crossfadePointStart                               = 0;

    /// <summary>
    /// The crossfade runs from 40% to 80% of the note width. For a note 50 wide, the colour mixes
    /// between x = 20 and x = 40.
    /// </summary>
    const float relativeCrossfadePointEnd                   = 0.8f;
    const float relativeCrossfadePointStart                 = 0.4f;
    const float maxNoteFillerColorFadeTimeMs                = 150f;
    bool midiInput                                             = false;

    bool  currentlyUsed;
    public bool CurrentlyUsed
    {
        get { return currentlyUsed; }
        set
        {
            currentlyUsed = value;
            // A released graphic drops its note, so DoesRepresentGraphic cannot match it to a note
            // it showed earlier.
            if( !currentlyUsed )
            {
                RenderedObject = null;
            }
        }
    }

    ColorUpdater      colorUpdater;
    bool              colorFadingEnabled;
    public bool ColorFadingEnabled
    {
        get { return colorFadingEnabled; }
        set
        {
            colorFadingEnabled = value;
            // Disabling fading also stops the ColorUpdater, so a fade already running cannot
            // overwrite a static colour set afterwards.
            if( !colorFadingEnabled && colorUpdater.enabled )
            {
                colorUpdater.enabled = false;
            }
        }
    }

    Outline           graphicOutline;
    bool              hasOutline;
    public bool       HasOutline
    {
        get
        {
            return hasOutline;
        }
        set
        {
            hasOutline = value;
            if( hasOutline )
            {
                // The Outline is added once and only toggled after that, so repeated calls never
                // stack components.
                if( graphicOutline == null )
                {
                    graphicOutline                  = gameObject.AddComponent<Outline>();
                    graphicOutline.effectDistance   = new Vector2( outlineEffectDistance, outlineEffectDistance );
                    var black                       = Color.black;
                    black.a                         = outlineColorAlpha;
                    graphicOutline.effectColor      = black;
                }
                graphicOutline.enabled          = true;
            }
            else if( graphicOutline != null )
            {
                graphicOutline.enabled = false;
            }
        }
    }

    Color defaultColor;
    /// <summary>
    /// Euler's number, used to scale the exponential curve in UpdateNoteColor back to 0..1.
    /// </summary>
    float neper = Mathf.Exp( 1 );

    public void Update()
    {
        // Nothing runs until SetNoteFillerParameters has supplied a mapper.
        if( timeToCursorPositionMapper == null )
        {
            return;
        }

        // The filling up carpet notes (i.e. accompaniment notes) work always after the expiration time.
        if( fillNoteGradually  )
        {
            // When the note is not playing, the filler holds its position, but its own colour
            // keeps fading.
            if( notePlaying )
            {
                noteFillerPosition = CalculateNoteFillerPosition();
                UpdateNoteColor();
            }

            noteFillerRect.SetAnchoredPositionX( noteFillerPosition );
            UpdateNoteFillerColor();
        }
    }

    /// <summary>
    /// Set the color of the notation graphic to the specified color. This color will not get overwritten by fading colors.
    /// </summary>
    public void SetStaticColor( Color color )
    {
        ColorFadingEnabled  = false;
        SetDefaultColor ( color );
        SetToDefaultColor   ();
    }

    /// <summary>
    /// Use this method when midi note (note that has not lighted up yet) is continuing until the ball hits it. The result appears similar to Xylophone attack.
    /// </summary>
    public void SetupFadeColoring( Color color )
    {
        SetDefaultColor ( color );
        SetToDefaultColor   ();
        ColorFadingEnabled  = true;
    }

    /// <summary>
    /// Calculates progress of noteFillerGO in the rectTransform, where we want to start fading note colors, changes speed to be capped to the default speed if it's faster than that.
    /// Fading time is capped at maxNoteFillerColorFadeTimeMs.
    /// </summary>
    private float CalculateNoteFillerPosition()
    {
        var currentCurrentPlaybackPositionInAir = LanleTor.Instance.GetExerciseAudioTrack().CurrentPlaybackPositionInAir;
        float currentNoteFillerPosition = timeToCursorPositionMapper.GetPosition( currentCurrentPlaybackPositionInAir );

        // This frame's movement in mapped x. previousPlaybackPositionX starts at 0, so the first
        // delta is the whole mapped position.
        float calculatedBallSpeedX = currentNoteFillerPosition - previousPlaybackPositionX;
        previousPlaybackPositionX = currentNoteFillerPosition;

        // A jump over 100 or a backwards step is replaced by the stored ballSpeedX. For example, a
        // delta of 250 after a seek advances the filler by ballSpeedX only.
        calculatedBallSpeedX = calculatedBallSpeedX > 100f || calculatedBallSpeedX < 0f ? ballSpeedX : calculatedBallSpeedX;

        noteFillerPosition += calculatedBallSpeedX;
        return noteFillerPosition;
    }

    /// <summary>
    /// Fades the color of a noteFillerGO to the Target color in a maxNoteFillerColorFadeTimeMs.
    /// </summary>
    private void UpdateNoteFillerColor()
    {
        // Reaches 1 after 0.15 s. At 60 fps each frame adds about 0.111, so the fade completes in
        // about 9 frames, and the clamp below holds it at 1.
        float delta = Time.deltaTime / 0.15f;
        noteFillerColorFade += delta;
        noteFillerColorFade = noteFillerColorFade > 1f ? 1f : noteFillerColorFade;
        this.noteFillerImage.color = Color32.Lerp( defaultColor, targetColor, noteFillerColorFade );
    }

    /// <summary>
    /// Fill a notation element to show which part of it has passed the cursor. This effect is also called as fill down effect.
    /// </summary>
    private void UpdateNoteColor()
    {
        if ( noteFillerPosition >= crossfadePointStart && noteFillerPosition < crossfadePointEnd )
        {
            // The curve (e^t - 1)/(e - 1) starts slowly and ends fast over t in [0,1). At t = 0.5
            // it gives about 0.378. A zero-width note has start equal to end, so this branch never
            // runs and there is no division by zero.
            float relativeFillerPosition = (Mathf.Exp(( noteFillerPosition - crossfadePointStart ) / ( crossfadePointEnd - crossfadePointStart )) - 1) / (neper - 1);
            relativeFillerPosition = relativeFillerPosition > 1f ? 1f : relativeFillerPosition;

            Color32 mixedColor = Color32.Lerp( defaultColor, targetColor, relativeFillerPosition );
            SetColor( mixedColor );
        }
        else if ( noteFillerPosition >= crossfadePointEnd )
        {
            // Past 80%, the ColorUpdater finishes the job. If fading is disabled, FadeToColor does
            // nothing and the last mixed colour stays.
            FadeToColor( NotationColors.GetHighlightColor(), 6f );
            SetMaskState( false );
            // From here Update skips all filler work, so the filler freezes where it is.
            fillNoteGradually   = false;
        }
    }

    public object RenderedObject { get; set; }

    /// <summary>
    /// When NoteGraphic is re-used, it can represent a different note. To avoid accidentally highlighting different notes with the piano keys we use this method to check that the note matches
    /// </summary>
    public bool DoesRepresentGraphic( object rendered )
    {
        // An unused graphic, or a null query, never matches.
        if( RenderedObject == null || rendered == null )
        {
            return false;
        }
        // Matching is by GetHashCode, so two objects with equal hash codes count as the same note.
        return rendered.GetHashCode() == RenderedObject.GetHashCode();
    }

    public MusicScore.Note GetRepresentedNoteIfAny()
    {
        return RenderedObject as MusicScore.Note;
    }

    void Awake()
    {
        rectTransform       = gameObject.AddComponent<RectTransform>();
        canvasRenderer      = gameObject.AddComponent<CanvasRenderer>();
        noteMask            = gameObject.AddComponent<Mask>();

        // The filler GameObject is created once for the component's lifetime. Only its
        // RectTransform and Image are added and removed later.
        noteFillerGO        = new GameObject();
        noteFillerGO.transform.SetParent( gameObject.transform );
        // The ColorUpdater stays disabled until a fade starts, and it writes colours back through
        // IColorSettable on this object.
        colorUpdater        = gameObject.AddComponent<ColorUpdater>();
        colorUpdater.enabled= false;

        colorUpdater.colorSettables.Add( this );
    }

    [Inject]
    public void Initialize( IObservable<UserInputType> userInput )
    {
        // Keeps the latest input type. AddTo ties the subscription to this component, so it ends
        // when the component is destroyed.
        userInput.Subscribe( input => midiInput = (input == UserInputType.MIDI) ).AddTo( this );
    }

    void ResetRectTransform()
    {
        rectTransform.localPosition         = Vector3.zero;
        rectTransform.localScale            = Vector3.one;
        rectTransform.localEulerAngles      = Vector3.zero;
        rectTransform.anchorMin             = new Vector2( 0.5f, 0.5f );
        rectTransform.anchorMax             = new Vector2( 0.5f, 0.5f );
        rectTransform.pivot                 = new Vector2( 0.5f, 0.5f );
        // Reused graphics return to a 2 x 8 size. Callers must set the real size after SetParent.
        SetSize( new Vector2( 2, 8 ) );
    }

    public void SetDefaultColor( Color color )
    {
        defaultColor = color;
    }

    public void FadeToColor( Color color, float speed )
    {
        if( !colorFadingEnabled )
        {
            return;
        }

        colorUpdater.speed = speed;
        // The fade starts from the graphic's current colour.
        colorUpdater.UpdateColors( color, graphic.color );
    }

    /// <summary>
    /// Set notation graphic back to its default color.
    /// </summary>
    public void SetToDefaultColor()
    {
        if( colorFadingEnabled )
        {
            // Reuses whatever speed the previous fade set.
            FadeToColor( defaultColor, colorUpdater.speed );
        }
        else 
        {
            SetColor( defaultColor );
        }
        
        ResetGradualFiller();
    }

    /// <summary>
    /// Set all variables related to 'filling' notes to their default state.
    /// To be used when for example note expires or note's color needs to be modified.
    /// </summary>
    void ResetGradualFiller()
    {
        targetColor             = defaultColor;
        noteFillerColorFade     = 0;
        fillNoteGradually       = false;
        notePlaying             = false;
        SetMaskState( false );

        // A graphic with no filler has no filler position to reset.
        if( noteFillerRect == null )
        {
            return;
        }

        // The filler is anchored to the note's left edge with its pivot on its own right edge, so
        // its anchored x equals the filled width. At -1 the filler sits fully outside the mask.
        noteFillerRect.SetAnchoredPositionX( -1 );
    }

    /// <summary>
    /// Copy the graphics rectangle from the basic graphics parent
    /// </summary>
    private void SetupNoteFiller()
    {
        if( noteFillerRect == null )
        {
            return;
        }

        // The filler matches the note's size, so sliding it right by x uncovers exactly x of the
        // note.
        noteFillerRect.SetSizeDeltaX( rectTransform.GetSizeDeltaX() ) ;
        noteFillerRect.SetSizeDeltaY( rectTransform.GetSizeDeltaY() );
    }


    /// <summary>
    /// Set the color of the note when it appears on the screen
    /// </summary>
    public void SetColor( Color color )
    {
        graphic.color = color;
    }

    /// <summary>
    /// Set the parent of the notation element of the canvas
    /// </summary>
    public void SetParent( Transform parent )
    {
        // Reparenting is skipped when the parent is unchanged, but the transform is always reset.
        if (rectTransform.parent != parent)
        {
            rectTransform.SetParent( parent );
        }
        
        ResetRectTransform();
    }

    /// <summary>
    /// Turn the notation graphic into a text object and set it's properties
    /// </summary>
    /// <returns>Returns the TextGraphic component for further configuration</returns>
    public Text SetToText( Font font, int fontSize )
    {
        // Relies on this graphic having been made a Text on first use. GetGraphic keeps whichever
        // type came first.
        var textGraphic = this.GetGraphic<Text>();
        SetDefaultTextProperties( textGraphic, font, fontSize );
        return textGraphic;
    }

    /// <summary>
    /// Set the text only instead of configuring the font etc.
    /// </summary>
    public void SetText( string s )
    {
        var textGraphic = this.GetGraphic<Text>();
        textGraphic.text = s;
        return;
    }

    public void SetX( float x )
    {
        var pos = rectTransform.localPosition;
        pos.x = x;
        rectTransform.localPosition = pos;
    }

    public void SetY( float y )
    {
        var pos = rectTransform.localPosition;
        pos.y = y;
        rectTransform.localPosition = pos;
    }

    public float GetY()
    {
        return rectTransform.localPosition.y;
    }

    public float GetX()
    {
        return rectTransform.localPosition.x;
    }

    public void SetHeight( float H )
    {
        rectTransform.SetSizeDeltaY( H );
    }

    public void DefineAsNoteBlock( bool newIsNoteBlock, bool createNoteFillerImmediately = false )
    {
        isNoteBlock = newIsNoteBlock;
        if( isNoteBlock && createNoteFillerImmediately )
        {
            CreateNoteFiller    ();
            SetupNoteFiller     ();
        }
        else
        {
            // Without createNoteFillerImmediately, the filler components are removed even when the
            // graphic is a note block.
            DestroyNoteFiller   ();
        }
    }

    /// <summary>
    /// Set all parameters neccessary to perform gradual 'carpet' filling of the notation element with the highlight color.
    /// </summary>
    public void SetNoteFillerParameters( float xSpeedFadeInMs, float startTime, bool usingMultipleNotationHolders, PlaybackTimeTo3DPositionMapper timeMapper, bool midiNoteHit )
    {
        // Only note blocks fill. Other graphics ignore the call.
        if( !isNoteBlock )
        {
            return;
        }

        if( noteFillerRect == null || noteFillerImage == null )
        {
            CreateNoteFiller    ();
            SetupNoteFiller     ();
        }

        // The reset turns the mask off, so it must come before the mask is re-enabled.
        ResetGradualFiller();
        SetMaskState( true );
        fillNoteGradually       = true;
        // startTime is used directly as the filler's starting x.
        noteFillerPosition      = startTime;
        float noteWidth         = rectTransform.GetSizeDeltaX();
        crossfadePointEnd       = noteWidth * relativeCrossfadePointEnd;
        crossfadePointStart     = noteWidth * relativeCrossfadePointStart;
        targetColor             = NotationColors.GetHighlightColor();
        // With several notation holders, the earlier ballSpeedX is kept. Otherwise xSpeedFadeInMs
        // becomes the fallback per-frame step.
        ballSpeedX              = usingMultipleNotationHolders ? ballSpeedX : xSpeedFadeInMs;
        // Without MIDI input the fill always runs. With MIDI input it runs only when the note was
        // actually hit.
        notePlaying             = !midiInput || midiNoteHit;

        // Only the first mapper is kept. Later calls cannot replace it.
        if( timeToCursorPositionMapper == null )
        {
            timeToCursorPositionMapper = timeMapper;
        }
    }

    /// <summary>
    /// Stop color filling NoteFillerGO
    /// </summary>
    public void SetMidiNoteOff()
    {
        notePlaying = false;
    }

    public void SetWidth( float W )
    {
        rectTransform.SetSizeDeltaX( W );
    }

    public void SetSize( Vector2 size )
    {
        rectTransform.sizeDelta = size;
    }

    public void SetPosition( float x, float y )
    {
        rectTransform.localPosition = new Vector3( x, y, 0 );
    }

    public void SetPosition( Vector2 pos )
    {
        rectTransform.localPosition = pos;
    }

    public void SetPivotY( float Y )
    {
        rectTransform.SetPivotY( Y );
    }

    public void SetPivotX( float X )
    {
        rectTransform.SetPivotX( X );
    }


    void CreateNoteFiller()
    {
        if( this.noteFillerRect == null )
        {
            this.noteFillerRect         = noteFillerGO.AddComponent<RectTransform>();
            this.noteFillerRect.anchorMax   = new Vector2( 0f, 0.5f );
            this.noteFillerRect.anchorMin   = new Vector2( 0f, 0.5f );
            this.noteFillerRect.pivot       = new Vector2( 1f, 0.5f );
        }

        if( this.noteFillerImage == null )
        {
            this.noteFillerImage        = noteFillerGO.AddComponent<Image>();
            this.noteFillerImage.sprite = noteFillerGO.GetComponentInParent<Image>().sprite;
            this.noteFillerImage.type   = Image.Type.Sliced;

        }
    }

    void DestroyNoteFiller()
    {
        if( this.noteFillerRect != null )
        {
            // Destroy takes effect at the end of the frame, but the fields are cleared
            // immediately.
            Destroy( noteFillerGO.GetComponent<RectTransform>() );
            this.noteFillerRect = null;
        }

        if( this.noteFillerImage != null )
        {
            Destroy( noteFillerGO.GetComponent<Image>() );
            this.noteFillerImage = null;
        }
    }

    public void SetMaskState( bool enable )
    {
        // The mask and the filler object are always switched together, and only when the state
        // changes.
        if( noteMask.enabled != enable )
        {
            noteMask.enabled = enable;
            noteFillerGO.SetActive( enable );
        }
    }

    /// <summary>
    /// Turn the notation graphic into an image object and set it's properties
    /// </summary>
    /// <returns>Returns the imageGraphic component for further configuration</returns>
    public Image SetToImage(Sprite sprite, UnityEngine.UI.Image.Type type)
    {
        var imageGraphic = this.GetGraphic<Image>();
        imageGraphic.sprite = sprite;

        if ( type != imageGraphic.type )
        {
            imageGraphic.type = type;
        }

        if (!imageGraphic.fillCenter)
        {
            imageGraphic.fillCenter = true;
        }


        return imageGraphic;
    }

    /// <summary>
    /// Create and store the specific graphic or return the previously stored specific
    /// component
    /// 
    /// BE SURE TO CALL ONLY ONCE FOR THIS NOTATION GRAPHIC OBJECT. 
    /// IF NOT: THEN YOU MIGHT WANT TO WRITE SOMETHING MORE CREATIVE.
    /// </summary>
    public T GetGraphic<T>() where T : Graphic
    {
        if (this.graphic == null)
        {
            // The first type requested sticks. A later call with a different T returns null
            // because of the as cast.
            this.graphic = gameObject.AddComponent<T>();
            // Notation graphics must not catch raycasts, so they never block UI input underneath.
            this.graphic.raycastTarget = false;
        }

        return this.graphic as T;
    }

    static UnityEngine.UI.Text SetDefaultTextProperties( Text textGraphic, Font font, int fontSize)
    {
        textGraphic.font                    = font;
        // Rich text is off, so markup-like characters in the notation text are drawn literally.
        textGraphic.supportRichText         = false;
        textGraphic.fontSize                = fontSize;
        textGraphic.alignment               = TextAnchor.MiddleLeft;
        textGraphic.color                   = Color.black;
        textGraphic.verticalOverflow        = VerticalWrapMode.Overflow;
        textGraphic.horizontalOverflow      = HorizontalWrapMode.Overflow;
        textGraphic.fontStyle               = FontStyle.Normal;

        return textGraphic;
    }

    /// <summary>
    /// Calls are compiled out, arguments included, unless ENABLE_SHEET_MUSIC_GAMEOBJECT_NAMES is
    /// defined.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_SHEET_MUSIC_GAMEOBJECT_NAMES")]
    public void SetName( string name )
    {
        base.gameObject.name = name;
    }
}
