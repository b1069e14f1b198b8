/*
 * Chord block on the tab highway that sets up its meshes, labels and strum arrow and animates its
 * colour each frame. SetColor starts a fade from the last applied colour to a new target. Update
 * then either steps that fade in coarse increments or, when SetGradualFillerParameters enabled
 * gradual filling, grows a filler mesh with the playback position during playback. While filling,
 * it fades the filler's colour and, past a point, the underlying block's colour. Vertex colours
 * are written through buffers shared by all instances and sized from the first instance's meshes.
 */
using Drasaren.WelEvaluator;
using LanleTor;
using UnityEngine;

public class TabChordBlock : TabBlock
{
    public enum StrumDirection
    {
        Unknown,
        Down,
        Up
    }

    /// <summary>
    /// Render queue values for the block and filler materials. The arpeggio region value is one
    /// lower than the default, and Unity draws lower queues first.
    /// </summary>
    private readonly int DefaultRenderQueue = 3000;
    private readonly int ArpeggioRegionRenderQueue = 2999;

    public GameObject chordBlock;
    public GameObject chordBlockFiller;
    private Transform chordBlockTransform;
    private Transform chordBlockFillerTransform;
    private Mesh chordBlockMesh;
    private Mesh chordBlockFillerMesh;
    public MeshRenderer strumQuad;
    private Transform strumQuadTransform;
    public TextMesh mainLabel;
    public TextMesh mainLabelShadow;
    public TextMesh secondaryLabel;
    public TextMesh secondaryLabelShadow;
    public Material downDirectionMaterial;
    public Material upDirectionMaterial;
    private Material blockRendererMaterial;
    private Material blockFillerRendererMaterial;
    /// <summary>
    /// These static buffers are shared by every chord block and are sized only once, from the
    /// vertex counts of the first block to wake.
    /// </summary>
    static Color32[] vertexColorBuffer;
    static Color32[] fillerVertexColorBuffer;

    private TabBlockBouncer bouncer;
    private bool bounceEnabled = true;

    /// <summary>
    /// This value is the filler colour fade time, and also the remaining-time threshold at or below
    /// which gradual filling is not used.
    /// </summary>
    private const float maxChordFillerColorFadeTimeMs = 300f;
    /// <summary>
    /// These values are fractions of the note width: the underlying block crossfades between 0.4
    /// and 0.8 of it, and at 0.8 the filler snaps to full width.
    /// </summary>
    private const float relativeCrossfadePointEnd = .8f;
    private const float relativeCrossfadePointStart = .4f;

    private void Awake()
    {
        chordBlockTransform = chordBlock.transform;
        chordBlockFillerTransform = chordBlockFiller.transform;
        // Reading MeshFilter.mesh and Renderer.material gives this instance its own copies, so
        // vertex colour and render queue changes affect only this block.
        chordBlockMesh = chordBlock.GetComponent<MeshFilter>().mesh;
        chordBlockFillerMesh = chordBlockFiller.GetComponent<MeshFilter>().mesh;
        // The filler starts hidden and is shown by SetFillerWidth once it gets a non-zero width.
        chordBlockFiller.SetActive(false);
        blockRendererMaterial = chordBlock.GetComponent<Renderer>().material;
        blockFillerRendererMaterial = chordBlockFiller.GetComponent<Renderer>().material;

        this.strumQuadTransform = strumQuad.gameObject.transform;

        if (vertexColorBuffer == null) {
            vertexColorBuffer = new Color32[chordBlockMesh.vertexCount];
        }
        if (fillerVertexColorBuffer == null) {
            fillerVertexColorBuffer = new Color32[chordBlockFillerMesh.vertexCount];
        }

        bouncer = GetComponent<TabBlockBouncer>();

        SetChordGraphicsSortingOrders();
    }

    /// <summary>
    /// The block itself gets sorting order 0, and the labels, shadows, strum quad and filler all
    /// get order 1.
    /// </summary>
    private void SetChordGraphicsSortingOrders()
    {
        SetMeshRendererSortingOrder(mainLabel, 1);
        SetMeshRendererSortingOrder(mainLabelShadow, 1);
        SetMeshRendererSortingOrder(secondaryLabel, 1);
        SetMeshRendererSortingOrder(secondaryLabelShadow, 1);
        SetMeshRendererSortingOrder(strumQuadTransform, 1);
        SetMeshRendererSortingOrder(chordBlockFillerTransform, 1);
        SetMeshRendererSortingOrder(chordBlockTransform, 0);
    }

    void Update()
    {
        // The gradual fill only advances while playback runs, so a paused fill waits in place. The
        // plain fade runs whether or not playback is running.
        bool isPlaying = MainGameplayController.Instance.IsPlaying();

        if (fillNoteGradually)
        {
            if (isPlaying)
            {
                GradualChordFillRoutine();
            }
        }
        else 
        {
            ChordColorFadeRoutine();
        }
    }

    void GradualChordFillRoutine()
    {
        if (timeToPositionMapper == null)
        {
            return;
        }

        // Example with a note width of 10, where the crossfade runs from 4 to 8. Each frame the
        // filler grows by how far the playback position moved since the last frame. Between 4 and
        // 8 the block underneath is recoloured. Once the filler reaches 8 it jumps to 10, so the
        // next frame takes the finishing branch.
        if (fillerWidth < this.noteWidth)
        {
            var audioTime = DSPStatus.Instance.CurrentPlaybackPositionInAir;
            float chordPositionX = this.timeToPositionMapper.GetPosition(audioTime);
            float deltaCoordinateX = chordPositionX - previousPlaybackPositionX;
            previousPlaybackPositionX = chordPositionX;

            fillerWidth += deltaCoordinateX;

            // The filler's colour progress rises by the frame time over 0.3 s and is capped at 1,
            // so it reaches the target colour after 0.3 s however far the filler has grown.
            float deltaColorFade = Time.deltaTime / (maxChordFillerColorFadeTimeMs / 1000f);
            colorFade += deltaColorFade;
            colorFade = colorFade > 1f ? 1f : colorFade;
            
            if (fillerWidth > crossfadePointStart && fillerWidth < crossfadePointEnd) {
                ColorfadeUnderLyingChord();
            }
            else if (fillerWidth >= crossfadePointEnd) {
                fillerWidth = noteWidth;
            }

            Color32 currentColor = Color32.Lerp(this.startColor, targetColor, colorFade);
            SetFillerWidth(fillerWidth);
            SetMeshColors(currentColor, fillerVertexColorBuffer, chordBlockFillerMesh);
        }
        else
        {
            // Finishing sets the underlying block to the exact target colour and leaves gradual
            // mode. The filler is left visible at full width.
            SetMeshColors(targetColor, vertexColorBuffer, chordBlockMesh);
            fillNoteGradually = false;
        }
    }

    void ColorfadeUnderLyingChord()
    {
        // With t as the fraction of the way through the crossfade span, this computes (exp(t) - 1)
        // / (neper - 1), which grows faster than linearly in t. The cap keeps the result at most
        // 1.
        float rel = (Mathf.Exp((fillerWidth - crossfadePointStart) / (crossfadePointEnd - crossfadePointStart)) - 1f) / (neper - 1f);
        rel = rel > 1f ? 1f : rel;

        Color32 currentColor = Color32.Lerp(this.startColor, this.targetColor, rel);
        SetMeshColors(currentColor, vertexColorBuffer, chordBlockMesh);
    }
    
    void ChordColorFadeRoutine()
    {
        // At 60 frames per second, colorFade grows by about 0.1 per frame and reaches 1 in about a
        // sixth of a second. The applied colour only changes when colorFade passes
        // nextApplicableColorFade, which then moves 0.1 beyond it, so the block steps through a
        // few colours and rewrites the same colour in between.
        colorFade += Time.smoothDeltaTime * 6;
        if (colorFade >= 1)
        {
            // At or past 1 the exact target is applied rather than a lerped value.
            previouslySetColor = targetColor;
            nextApplicableColorFade = colorFade;
        }
        else if (colorFade > nextApplicableColorFade)
        {
            previouslySetColor = Color32.Lerp(startColor, targetColor, colorFade);
            nextApplicableColorFade = colorFade + 0.1f;
        }
        SetMeshColors(previouslySetColor, vertexColorBuffer, chordBlockMesh);
    }

    public void SetChordBlockStringSpan(float newStringSpan)
    {
        SetStringSpan(chordBlockTransform, newStringSpan);
        SetStringSpan(strumQuadTransform, newStringSpan);
        SetStringSpan(chordBlockFillerTransform, newStringSpan);
    }

    /// <summary>
    /// Changing the width scales the block and the strum quad, then collapses and hides the filler.
    /// </summary>
    public void SetBlockWidth(float newBlockWidth)
    {
        SetNoteWidth(chordBlockTransform, newBlockWidth);
        SetNoteWidth(strumQuadTransform, newBlockWidth);
        this.noteWidth = newBlockWidth;
        SetFillerWidth(0);
    }

    void SetFillerWidth(float newWidth)
    {
        // A zero width hides the filler rather than scaling it to nothing.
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
            SetNoteWidth(chordBlockFillerTransform, newWidth);
        }
    }

    public void SetChordTextLabels(string mainText, string secondaryText)
    {
        bool hasValidMainText = !string.IsNullOrEmpty(mainText);
        // The secondary label is only shown when there is also main text.
        bool hasValidSecondaryText = hasValidMainText && !string.IsNullOrEmpty(secondaryText);
        mainLabel.gameObject.SetActive(hasValidMainText);
        secondaryLabel.gameObject.SetActive(hasValidSecondaryText);

        if (hasValidMainText)
        {
            this.mainLabel.text = mainText;
            this.mainLabelShadow.text = mainText;
        }

        if (hasValidSecondaryText)
        {
            this.secondaryLabel.text = secondaryText;
            this.secondaryLabelShadow.text = secondaryText;
        }
    }

    public void SetChordTextLabelSizes(float primaryTextSize, float secondaryTextSize)
    {
        this.mainLabel.gameObject.GetComponent<TextMesh>().characterSize = primaryTextSize;
        this.mainLabelShadow.gameObject.GetComponent<TextMesh>().characterSize = primaryTextSize;
        this.secondaryLabel.gameObject.GetComponent<TextMesh>().characterSize = secondaryTextSize;
        this.secondaryLabelShadow.gameObject.GetComponent<TextMesh>().characterSize = secondaryTextSize;
    }

    public void SetDefaultRenderQueue()
    {
        this.blockRendererMaterial.renderQueue = DefaultRenderQueue;
        this.blockFillerRendererMaterial.renderQueue = DefaultRenderQueue;
    }

    public void SetArpeggioRegionRenderQueue()
    {
        this.blockRendererMaterial.renderQueue=ArpeggioRegionRenderQueue;
        this.blockFillerRendererMaterial.renderQueue = ArpeggioRegionRenderQueue;
    }

    /// <summary>
    /// A new fade cancels any gradual fill and hides the filler. It starts from the colour last
    /// applied by ChordColorFadeRoutine, not from a colour the fill routine reached.
    /// </summary>
    public void SetColor(Color32 newColor)
    {
        ResetGradualFiller();

        this.startColor = previouslySetColor;
        this.targetColor = newColor;
        this.colorFade = 0;
        this.nextApplicableColorFade = 0;
    }

    void ResetGradualFiller()
    {
        this.fillNoteGradually = false;
        chordBlockFiller.SetActive(false);
    }

    public void DoVerticalBounce(float targetBounceAmount)
    {
        if (this.bounceEnabled)
        {
            this.bouncer.DoVerticalBounce(targetBounceAmount);
        }
    }

    /// <summary>
    /// Call this after SetBlockWidth and SetColor. The crossfade points are taken from the current
    /// note width, SetColor turns gradual filling off again, and filling is only enabled when the
    /// target colour is the success colour. Example: a note width of 10 gives crossfade points 4
    /// and 8, while a remaining time of 250 is below the 300 threshold, so filling stays off.
    /// </summary>
    public void SetGradualFillerParameters(PlaybackTimeTo3DPositionMapper positiontoTimeMapper, float currentFillerWidth, float remainingTiming)
    {
        bool fillsOverTheNoteDuration = (remainingTiming > maxChordFillerColorFadeTimeMs);
        this.fillerWidth = currentFillerWidth;
        this.timeToPositionMapper = positiontoTimeMapper;
        // Seeding the previous position means the first frame adds only the movement since this
        // call, not the whole distance from the origin.
        previousPlaybackPositionX = positiontoTimeMapper.GetPosition(DSPStatus.Instance.CurrentPlaybackPositionInAir);
        this.crossfadePointEnd = noteWidth * relativeCrossfadePointEnd;
        this.crossfadePointStart = noteWidth * relativeCrossfadePointStart;
        this.fillNoteGradually = NoteFillingEnabled && fillsOverTheNoteDuration &&  targetColor == ColorHandler.SuccessfullChordBlockColor;
    }

    public void SetBounceEnabled(bool enabled)
    {
        this.bounceEnabled = enabled;
    }

    /// <summary>
    /// Unknown hides the strum quad; any other value picks the matching material and shows the
    /// quad.
    /// </summary>
    public void SetStrumDirection(StrumDirection newStrumDirection)
    {
        if (newStrumDirection == StrumDirection.Unknown)
        {
            this.strumQuad.gameObject.SetActive(false);
        }
        else
        {
            strumQuad.material = (newStrumDirection == StrumDirection.Down) ? downDirectionMaterial : upDirectionMaterial;
            this.strumQuad.gameObject.SetActive(true);
        }
    }
}
