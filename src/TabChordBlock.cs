/*
 * Draws one chord block on the tab highway: a colored block mesh, an optional filler mesh that
 * grows across it with playback, a strum-direction quad and main and secondary text labels.
 * Callers size the block, set labels, color and strum direction, then may start a gradual fill;
 * Update then animates color each frame. The gradual fill advances the filler from the mapped
 * playback position and crossfades the underlying block before handing off to the target color.
 * The raw label, color and direction values are stored so a mastery level change can reapply them
 * under the current hiding rules.
 */
using System;
using LanleTor;
using Zenject;
using UniRx;

using static MasteryMode;
using static UIRectTransformUtility;

using UnityEngine;

public class TabChordBlock : TabBlock
{
    public enum StrumDirection
    {
        Unknown,
        Down,
        Up
    }

    public GameObject chordBlock;
    public GameObject chordBlockFiller;
    Transform chordBlockTransform;
    Transform chordBlockFillerTransform;
    Mesh chordBlockMesh;
    Mesh chordBlockFillerMesh;

    public MeshRenderer strumQuad;
    Transform strumQuadTransform;

    public TextMesh mainLabel;
    public TextMesh mainLabelShadow;
    public TextMesh secondaryLabel;
    public TextMesh secondaryLabelShadow;
    public Material downDirectionMaterial;
    public Material upDirectionMaterial;

    Material blockRendererMaterial;
    Material blockFillerRendererMaterial;

    /// <summary>
    /// Static, so one buffer per mesh kind is shared by every chord block; it is sized from the
    /// vertex count of whichever instance wakes first.
    /// </summary>
    static Color32[] vertexColorBuffer;
    static Color32[] fillerVertexColorBuffer;

    TabBlockBouncer bouncer;

    /// <summary>
    /// Compared against the user wait time passed to SetGradualFillerParameters; also matches the
    /// 0.3 s divisor used for the filler color fade.
    /// </summary>
    const float maxChordFillerColorFadeTimeMs = 300f;
    /// <summary>
    /// Fractions of NoteWidth bounding the crossfade of the underlying block, e.g. NoteWidth 10
    /// gives a crossfade from 4 to 8.
    /// </summary>
    const float relativeCrossfadePointEnd = 0.8f;
    const float relativeCrossfadePointStart = 0.4f;

    /// <summary>
    /// Unmodified color, texts and direction kept so HandleMasteryLevelChange can re-run the
    /// setters with the original input.
    /// </summary>
    Color32 realColor;
    bool isRealColorEvaluation;
    string previousMainText;
    string previousSecondaryText;
    StrumDirection realDirection;

    bool bounceEnabled = true;

    IBackingTrackStateProvider backingTrackState;

    /// <summary>
    /// One less for arpeggio regions, so those materials are queued just before the default-queue
    /// ones.
    /// </summary>
    readonly int DefaultRenderQueue = 3000;
    readonly int ArpeggioRegionRenderQueue = 2999;

    [Inject]
    public void Initialize(IBackingTrackStateProvider chordBlockNotificationBus)
    {
        backingTrackState = chordBlockNotificationBus;
    }

    void Awake()
    {
        chordBlockTransform = chordBlock.transform;
        chordBlockFillerTransform = chordBlockFiller.transform;
        chordBlockMesh = chordBlock.GetComponent<MeshFilter>().mesh;
        chordBlockFillerMesh = chordBlockFiller.GetComponent<MeshFilter>().mesh;
        // The filler starts hidden; SetFillerWidth turns it on once it gets a nonzero width.
        chordBlockFiller.SetActive(false);

        blockRendererMaterial = chordBlock.GetComponent<Renderer>().material;
        blockFillerRendererMaterial = chordBlockFiller.GetComponent<Renderer>().material;

        strumQuadTransform = strumQuad.gameObject.transform;

        if (vertexColorBuffer == null)
        {
            vertexColorBuffer = new Color32[chordBlockMesh.vertexCount];
        }

        if (fillerVertexColorBuffer == null)
        {
            fillerVertexColorBuffer = new Color32[chordBlockFillerMesh.vertexCount];
        }

        bouncer = GetComponent<TabBlockBouncer>();

        SetChordGraphicsSortingOrders();

        // AddTo ties the subscription to this object's lifetime.
        MasteryMode.LevelChanged.Subscribe(HandleMasteryLevelChange).AddTo(this);
    }

    void SetChordGraphicsSortingOrders()
    {
        // Labels draw above the strum quad and filler, which draw above the base block.
        SetMeshRendererSortingOrder(mainLabel, 2);
        SetMeshRendererSortingOrder(mainLabelShadow, 2);
        SetMeshRendererSortingOrder(secondaryLabel, 2);
        SetMeshRendererSortingOrder(secondaryLabelShadow, 2);

        SetMeshRendererSortingOrder(strumQuadTransform, 1);
        SetMeshRendererSortingOrder(chordBlockFillerTransform, 1);
        SetMeshRendererSortingOrder(chordBlockTransform, 0);
    }

    void Update()
    {
        bool isPlaying = backingTrackState.PlaybackState == PlaybackState.Playing;

        // While a gradual fill is pending but playback is paused, nothing updates, so the filler
        // freezes in place.
        if (FillNoteGradually)
        {
            if (isPlaying)
            {
                GradualChordFillRoutine();
            }
        }

        else
        {
            // Runs every frame even after the fade completes, rewriting the block's vertex colors
            // with PreviouslySetColor.
            ChordColorFadeRoutine();
        }
    }

    void GradualChordFillRoutine()
    {
        if (TimeToPositionMapper == null)
        {
            return;
        }

        // Once FillerWidth reaches NoteWidth, the else branch applies the target color to the base
        // block and ends the fill.
        if (FillerWidth < NoteWidth)
        {
            TimeSpan playbackTime = LanleTor.Instance.GetExerciseAudioTrack().CurrentPlaybackPositionInAir;
            float currentAbsoluteX = TimeToPositionMapper.GetPosition(playbackTime);
            // The filler grows by how far the mapped playback position moved since the last frame,
            // so it tracks audio time rather than frame time.
            float deltaPosition = currentAbsoluteX - PreviousPlaybackPositionX;
            PreviousPlaybackPositionX = currentAbsoluteX;
            FillerWidth += deltaPosition;

            // Dividing by 0.3 makes the filler color reach the target after 0.3 s; at 60 fps that
            // is about 0.056 per frame, roughly 18 frames.
            float deltaTime = Time.deltaTime / 0.3f;
            ColorFade += deltaTime;
            ColorFade = ColorFade > 1 ? 1 : ColorFade;


            if (FillerWidth > CrossfadePointStart && FillerWidth < CrossfadePointEnd)
            {
                ColorfadeUnderLyingChord();
            }
            else if (FillerWidth >= CrossfadePointEnd)
            {
                // Snapping here makes the next frame take the finishing branch, e.g. NoteWidth 10,
                // filler 8.2 becomes 10.
                FillerWidth = NoteWidth; // A filler width can exceed the base note width a little bit, so we set it to it
            }

            Color32 color = Color32.Lerp(StartColor, TargetColor, ColorFade);

            SetFillerWidth(FillerWidth);
            SetMeshColors(color, fillerVertexColorBuffer, chordBlockFillerMesh);
        }
        else
        {
            SetMeshColors(TargetColor, vertexColorBuffer, chordBlockMesh);
            FillNoteGradually = false;
        }
    }

    void ColorfadeUnderLyingChord()
    {
        // At FillerWidth equal to CrossfadePointStart the exponent is 0 and the factor is 0, so
        // the block keeps StartColor; it rises nonlinearly toward the end point and is clamped at
        // 1.
        float exponentialMultiplier = (Mathf.Exp((FillerWidth - CrossfadePointStart) / (CrossfadePointEnd - CrossfadePointStart)) - 1) / (neper - 1);
        exponentialMultiplier = exponentialMultiplier > 1 ? 1 : exponentialMultiplier;

        Color32 color = Color32.Lerp(StartColor, TargetColor, exponentialMultiplier);
        SetMeshColors(color, vertexColorBuffer, chordBlockMesh);
    }

    void ChordColorFadeRoutine()
    {
        // Multiplying by 6 completes the fade in about 1/6 s.
        ColorFade += Time.smoothDeltaTime * 6; // No division for 166ms

        if (ColorFade >= 1)
        {
            PreviouslySetColor = TargetColor;
            NextApplicableColorFade = ColorFade;
        }
        else if (ColorFade > NextApplicableColorFade)
        {
            PreviouslySetColor = Color32.Lerp(StartColor, TargetColor, ColorFade);
            NextApplicableColorFade = ColorFade + 0.1f;
        }

        SetMeshColors(PreviouslySetColor, vertexColorBuffer, chordBlockMesh);
    }

    public void SetChordBlockStringSpan(float newStringSpan)
    {
        chordBlockTransform.SetLocalScaleY(newStringSpan);
        strumQuadTransform.SetLocalScaleY(newStringSpan);
        chordBlockFillerTransform.SetLocalScaleY(newStringSpan);
    }

    public void SetBlockWidth(float newWidth)
    {
        chordBlockTransform.SetLocalScaleX(newWidth);
        strumQuadTransform.SetLocalScaleX(newWidth);

        NoteWidth = newWidth;

        // A new width resets the filler to zero, which hides it.
        SetFillerWidth(0);
    }

    void SetFillerWidth(float newWidth)
    {
        if (newWidth == 0)
        {
            chordBlockFiller.SetActive(false);
        }
        else
        {
            if (!chordBlockFiller.activeSelf)
            {
                chordBlockFiller.SetActive(true);
            }

            chordBlockFillerTransform.SetLocalScaleX(newWidth);
        }
    }

    public void SetChordTextLabels(string mainText, string secondaryText)
    {
        previousMainText = mainText;
        previousSecondaryText = secondaryText;

        bool mainTextExists = !string.IsNullOrEmpty(mainText);
        // A secondary label is shown only when there is also a main label.
        bool secondaryTextExists = mainTextExists && !string.IsNullOrEmpty(secondaryText);
        // At the hidden-names level both labels are hidden, but the raw texts stay stored for a
        // later level change.
        if (MasteryMode.Level >= HidingLevel.HiddenChordNamesAndColors)
        {
            mainTextExists = false;
            secondaryTextExists = false;
        }

        mainLabel.gameObject.SetActive(mainTextExists);
        secondaryLabel.gameObject.SetActive(secondaryTextExists);

        if (mainTextExists)
        {
            mainLabel.text = mainText;
            mainLabelShadow.text = mainText;

        }

        if (secondaryTextExists)
        {
            secondaryLabel.text = secondaryText;
            secondaryLabelShadow.text = secondaryText;
        }
    }

    public void SetChordTextLabelSizes(float mainTextSize, float secondaryTextSize)
    {
        // The ones for shadows get the same size as their labels so the shadow stays aligned under
        // the text.
        mainLabel.gameObject.GetComponent<TextMesh>().characterSize = mainTextSize;
        mainLabelShadow.gameObject.GetComponent<TextMesh>().characterSize = mainTextSize;
        secondaryLabel.gameObject.GetComponent<TextMesh>().characterSize = secondaryTextSize;
        secondaryLabelShadow.gameObject.GetComponent<TextMesh>().characterSize = secondaryTextSize;
    }

    public void SetDefaultRenderQueue()
    {
        blockRendererMaterial.renderQueue = DefaultRenderQueue;
        blockFillerRendererMaterial.renderQueue = DefaultRenderQueue;
    }

    public void SetArpeggioRegionRenderQueue()
    {
        blockRendererMaterial.renderQueue = ArpeggioRegionRenderQueue;
        blockFillerRendererMaterial.renderQueue = ArpeggioRegionRenderQueue;
    }

    public void SetColor(Color32 newColor, bool isEvaluationColor)
    {
        realColor = newColor;
        isRealColorEvaluation = isEvaluationColor;

        // Only fully opaque colors count as needing hiding; a color with any other alpha is left
        // as is.
        bool isHiddenVisual = MasteryMode.Level >= HidingLevel.HiddenChordNamesAndColors && newColor.a == 255; // Any alpha != 255 is acceptable as already hidden
        bool isSilentVisual = MasteryMode.Level >= HidingLevel.AllHidden;

        if (isSilentVisual)
        {
            newColor = new Color32(0, 0, 0, 0);
        }
        else if (!isEvaluationColor && isHiddenVisual)
        {
            // Evaluation colors are still shown at the hidden level; only non-evaluation colors
            // become grey.
            newColor = Colors.Grey5; // Grey5 so the chords create a layer on top of the highway background of the same color
        }

        // Any gradual fill in progress is cancelled, so SetGradualFillerParameters must come after
        // SetColor for the fill to run.
        ResetGradualFiller();
        // The new fade starts from whatever color was last applied, giving a smooth transition
        // rather than a jump.
        StartColor = PreviouslySetColor;
        TargetColor = newColor;
        ColorFade = 0;
        NextApplicableColorFade = 0;
    }

    void ResetGradualFiller()
    {
        FillNoteGradually = false;
        chordBlockFiller.SetActive(false);
    }

    public void DoVerticalBounce(float factor)
    {
        if (bounceEnabled)
        {
            bouncer.DoVerticalBounce(factor);
        }
    }

    public void SetGradualFillerParameters(PlaybackTimeTo3DPositionMapper timeToPositionMapper, float beginGap, float userWaitTime)
    {
        // Fill is only enabled when the wait exceeds 300, e.g. 250 leaves it off and 350 allows
        // it.
        bool userWaitedEnough = userWaitTime > maxChordFillerColorFadeTimeMs;

        FillerWidth = beginGap;
        TimeToPositionMapper = timeToPositionMapper;
        // Seeds the previous position so the first fill frame adds only the movement since this
        // call, not the whole distance from the start.
        PreviousPlaybackPositionX = TimeToPositionMapper.GetPosition(LanleTor.Instance.GetExerciseAudioTrack().CurrentPlaybackPositionInAir);
        // Reads NoteWidth, so SetBlockWidth must have been called first.
        CrossfadePointEnd = NoteWidth * relativeCrossfadePointEnd;
        CrossfadePointStart = NoteWidth * relativeCrossfadePointStart;

        // Reads the evaluation flag stored by the latest SetColor.
        FillNoteGradually = NoteFillingEnabled && userWaitedEnough && !isRealColorEvaluation; // Only enabled for non-evaluation colors
    }

    public void SetBounceEnabled(bool isEnabled)
    {
        bounceEnabled = isEnabled;
    }

    public void SetStrumDirection(StrumDirection newValue)
    {
        realDirection = newValue;

        if (newValue == StrumDirection.Unknown || MasteryMode.Level >= HidingLevel.AllHidden)
        {
            strumQuad.gameObject.SetActive(false);
        }
        else
        {
            // Left-hand mode swaps the materials, so a down strum shows the up material and vice
            // versa.
            if (!PrivarenSettings.leftHandMode)
            {
                strumQuad.material = newValue == StrumDirection.Down ? downDirectionMaterial : upDirectionMaterial;
            }
            else
            {
                strumQuad.material = newValue == StrumDirection.Down ? upDirectionMaterial : downDirectionMaterial;
            }

            strumQuad.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Re-running the three setters with the stored values applies the hiding rules for the new
    /// level; SetColor also cancels any gradual fill and restarts the color fade.
    /// </summary>
    void HandleMasteryLevelChange(HidingLevel level)
    {
        SetChordTextLabels(previousMainText, previousSecondaryText);
        SetColor(realColor, isRealColorEvaluation);
        SetStrumDirection(realDirection);
    }
}
