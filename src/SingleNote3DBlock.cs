using System;
using UnityEngine;

/// <summary>
/// One note of the 3D tab highway: a note mesh as long as the note lasts, with a rounded cap at
/// each end it does not slur into, a filler mesh over it that grows with the playback while the
/// note is played, the note-name and fret labels with their shadows, and the technique marks
/// (Expression).
///
/// The note and filler meshes are modelled three units long along x: x in [0, 1] is the start cap,
/// [1, 2] the body and [2, 3] the end cap. Setting a width moves every vertex to the same place
/// within its part, so the caps keep their size and the body stretches.
/// </summary>
public class SingleNote3DBlock : TabBlock
{
    /// <summary>The width of a cap; a note narrower than its caps shares its width between them.</summary>
    public const float CapWidth = 0.1f;

    /// <summary>Gradual filling only pays off when the note lasts longer than this.</summary>
    private const float MinFillTimeMs = 150f;

    private const float RelativeCrossfadePointEnd = 0.9f;
    private const float RelativeCrossfadePointStart = 0.4f;

    public MeshFilter NoteMeshFilter;
    public MeshFilter NoteFillerMeshFilter;
    public TextMesh NoteLabel;
    public TextMesh NoteLabelShadow;
    public TextMesh FretLabel;
    public TextMesh FretLabelShadow;
    public SingleNote3DExpression Expression;

    protected EditableMesh NoteMesh;
    protected EditableMesh NoteFillerMesh;
    protected bool HasStartCap = true;
    protected bool HasEndCap = true;
    protected string NoteLabelText = string.Empty;
    protected string FretLabelText = string.Empty;

    private float[] noteMeshTemplateX;
    private float[] fillerMeshTemplateX;
    private Color32[] noteColorBuffer;
    private Color32[] fillerColorBuffer;

    protected virtual void Awake()
    {
        NoteMesh = new EditableMesh(NoteMeshFilter.mesh);
        NoteFillerMesh = new EditableMesh(NoteFillerMeshFilter.mesh);
        noteMeshTemplateX = TemplateX(NoteMesh);
        fillerMeshTemplateX = TemplateX(NoteFillerMesh);
        noteColorBuffer = new Color32[NoteMesh.vertices.Length];
        fillerColorBuffer = new Color32[NoteFillerMesh.vertices.Length];
        SetNoteGraphicsSortingOrder();
    }

    private static float[] TemplateX(EditableMesh mesh)
    {
        var templateX = new float[mesh.vertices.Length];
        for (int i = 0; i < templateX.Length; i++)
        {
            templateX[i] = mesh.vertices[i].x;
        }
        return templateX;
    }

    /// <summary>Labels draw over the filler, which draws over the note mesh.</summary>
    public virtual void SetNoteGraphicsSortingOrder()
    {
        SetMeshRendererSortingOrder(NoteLabel, 2);
        SetMeshRendererSortingOrder(NoteLabelShadow, 2);
        SetMeshRendererSortingOrder(FretLabel, 2);
        SetMeshRendererSortingOrder(FretLabelShadow, 2);
        SetMeshRendererSortingOrder(NoteFillerMeshFilter, 1);
        SetMeshRendererSortingOrder(NoteMeshFilter, 0);
    }

    public virtual void SetNoteLabelText(string labelText, bool changeBaseText = true)
    {
        NoteLabel.text = labelText;
        NoteLabelShadow.text = labelText;
        if (changeBaseText)
        {
            NoteLabelText = labelText;
        }
    }

    public void SetFretLabelText(string labelText, bool changeBaseText = true)
    {
        FretLabel.text = labelText;
        FretLabelShadow.text = labelText;
        if (changeBaseText)
        {
            FretLabelText = labelText;
        }
    }

    /// <summary>Shows the stored texts again, keeping them as they are.</summary>
    public virtual void UpdateLabels()
    {
        SetNoteLabelText(NoteLabelText, false);
        SetFretLabelText(FretLabelText, false);
    }

    /// <summary>
    /// The widths of the start cap, the body and the end cap for a note this wide. A note slurred
    /// in from the previous one has no start cap, one slurred out to the next has no end cap.
    /// </summary>
    protected float[] GetMeshWidths(float width, bool hasStartCap, bool hasEndCap)
    {
        int caps = (hasStartCap ? 1 : 0) + (hasEndCap ? 1 : 0);
        float capWidth = caps == 0 ? 0f : Mathf.Min(CapWidth, width / caps);
        float startCap = hasStartCap ? capWidth : 0f;
        float endCap = hasEndCap ? capWidth : 0f;
        return new[] { startCap, width - startCap - endCap, endCap };
    }

    protected void SetNoteMeshHorizontalPositions(float[] partWidths, EditableMesh mesh)
    {
        float[] templateX = mesh == NoteFillerMesh ? fillerMeshTemplateX : noteMeshTemplateX;
        for (int i = 0; i < mesh.vertices.Length; i++)
        {
            mesh.vertices[i].x = PartPosition(templateX[i], partWidths);
        }
        mesh.Update();
    }

    /// <summary>Where a template x (0 to 3, one unit a part) lands for these part widths.</summary>
    private static float PartPosition(float templateX, float[] partWidths)
    {
        float x = 0f;
        for (int part = 0; part < partWidths.Length; part++)
        {
            float withinPart = Mathf.Clamp01(templateX - part);
            x += withinPart * partWidths[part];
        }
        return x;
    }

    public virtual void SetNoteWidth(float width, bool hasStartCap = true, bool hasEndCap = true)
    {
        NoteWidth = width;
        HasStartCap = hasStartCap;
        HasEndCap = hasEndCap;
        SetNoteMeshHorizontalPositions(GetMeshWidths(width, hasStartCap, hasEndCap), NoteMesh);
        // A new width discards any filler progress.
        SetNoteFillerWidth(0, false, false);
    }

    /// <summary>A width of 0 hides the filler instead of squeezing it to nothing.</summary>
    protected void SetNoteFillerWidth(float width, bool hasStartCap, bool hasEndCap)
    {
        if (width <= 0f)
        {
            NoteFillerMeshFilter.gameObject.SetActive(false);
            return;
        }
        NoteFillerMeshFilter.gameObject.SetActive(true);
        SetNoteMeshHorizontalPositions(GetMeshWidths(width, hasStartCap, hasEndCap), NoteFillerMesh);
    }

    /// <summary>
    /// Colours the note mesh, the filler or both. A new colour of the note starts a fade from the
    /// colour shown now (see Update) and ends any gradual fill.
    /// </summary>
    public void SetNoteColor(Color32 color, bool colorNote, bool colorFiller)
    {
        if (colorNote)
        {
            FillNoteGradually = false;
            StartColor = PreviouslySetColor;
            TargetColor = color;
            ColorFade = 0f;
            NextApplicableColorFade = 0f;
        }
        if (colorFiller)
        {
            SetMeshColors(color, fillerColorBuffer, NoteFillerMesh);
        }
    }

    /// <summary>
    /// Prepares the filler to grow with the playback from the note's start: the filler starts at
    /// the given width, and filling is only worth it when the note lasts long enough
    /// (playbackFetchInterval, in ms).
    /// </summary>
    public virtual void SetGradualFillerParameters(PlaybackTimeTo3DPositionMapper timeToPositionMapper, float musicScoreWidth, float playbackFetchInterval)
    {
        FillerWidth = musicScoreWidth;
        TimeToPositionMapper = timeToPositionMapper;
        PreviousPlaybackPositionX = TimeToPositionMapper.GetPosition(CurrentPlaybackPosition());
        CrossfadePointEnd = NoteWidth * RelativeCrossfadePointEnd;
        CrossfadePointStart = NoteWidth * RelativeCrossfadePointStart;
        FillNoteGradually = NoteFillingEnabled && playbackFetchInterval > MinFillTimeMs;
    }

    private static TimeSpan CurrentPlaybackPosition()
    {
        return LanleTor.Instance.GetExerciseAudioTrack().CurrentPlaybackPositionInAir;
    }

    protected virtual void Update()
    {
        if (FillNoteGradually)
        {
            if (LanleTor.Instance.IsPlaying())
            {
                GradualFill();
            }
            return;
        }
        ColorFadeStep();
    }

    /// <summary>
    /// Grows the filler by the playback's progress along x; between the crossfade points the note
    /// under it takes on the target colour, and once the filler covers the note the fill ends.
    /// </summary>
    private void GradualFill()
    {
        if (TimeToPositionMapper == null)
        {
            return;
        }
        if (FillerWidth >= NoteWidth)
        {
            SetMeshColors(TargetColor, noteColorBuffer, NoteMesh);
            FillNoteGradually = false;
            return;
        }
        float currentX = TimeToPositionMapper.GetPosition(CurrentPlaybackPosition());
        FillerWidth += currentX - PreviousPlaybackPositionX;
        PreviousPlaybackPositionX = currentX;
        if (FillerWidth >= CrossfadePointEnd)
        {
            FillerWidth = NoteWidth;
        }
        else if (FillerWidth > CrossfadePointStart)
        {
            float fade = (FillerWidth - CrossfadePointStart) / (CrossfadePointEnd - CrossfadePointStart);
            SetMeshColors(Color32.Lerp(StartColor, TargetColor, fade), noteColorBuffer, NoteMesh);
        }
        SetNoteFillerWidth(FillerWidth, HasStartCap, HasEndCap);
        SetMeshColors(TargetColor, fillerColorBuffer, NoteFillerMesh);
    }

    /// <summary>The colour of the note fades to its target in about a sixth of a second.</summary>
    private void ColorFadeStep()
    {
        if (ColorFade >= 1f && NextApplicableColorFade >= 1f)
        {
            return;
        }
        ColorFade = Mathf.Min(1f, ColorFade + Time.smoothDeltaTime * 6f);
        PreviouslySetColor = Color32.Lerp(StartColor, TargetColor, ColorFade);
        NextApplicableColorFade = ColorFade;
        SetMeshColors(PreviouslySetColor, noteColorBuffer, NoteMesh);
    }
}
