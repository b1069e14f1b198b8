/*
 * Draws a radar chart as a UI mesh: a spoke per entry of Values, an outer ring, optional inner
 * rings, and a shape whose corners sit at each value times half the rect's smaller side. A mesh
 * rebuild adds guide spokes, rings and the value shape in that order. The rings and shape share
 * one GizmoPoints field that carries the previous corner between quads, and each drawing method
 * resets it first.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISpiderGraph : MaskableGraphic
{
    [Header("Graph")]
    public bool Fill = true;
    public float Thickness = 5;
    [Range(0, 360)]
    public float Rotation = 0.0f;

    [Header("Outer Line")]
    public bool OuterLinesEnabled = true;
    public float OuterThickness = 5;
    public Color OuterLineColor;

    public bool GuideLinesEnabled = true;
    public float GuideThickness = 5;

    [Header("Inner Web")]
    [Range(0, 10)]
    public int InnerDivisions = 0;
    public Color InnerLineColor;

    public Color GuideLinesColor;

    [Range(0, 1)]
    public float[] Values = new float[3];

    private float size;
    private float sizeReference;
    private GizmoPoints data;

    /// <summary>
    /// Reading does no range check, so a bad index throws; writing ignores an out-of-range index
    /// and otherwise marks the graphic dirty.
    /// </summary>
    public float this[int index]
    {
        get
        {
            return Values[index];
        }
        set
        {
            if (index < 0 || index >= Values.Length)
            {
                return;
            }

            Values[index] = value;

            SetAllDirty();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        UpdateSizeAndThickness();

        data = new GizmoPoints();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        UpdateSizeAndThickness();

        base.OnRectTransformDimensionsChange();
    }

    /// <summary>
    /// Takes the smaller side so the chart fits, clamps Thickness to half of it and stores it back
    /// in the field. sizeReference is negative: a 200 by 300 rect gives size 200 and sizeReference
    /// -100, so each radius is a negative length and corners land opposite their nominal angle.
    /// </summary>
    private void UpdateSizeAndThickness()
    {
        size = rectTransform.rect.width;

        if (rectTransform.rect.width > rectTransform.rect.height)
        {
            size = rectTransform.rect.height;
        }
        else
        {
            size = rectTransform.rect.width;
        }

        Thickness = Mathf.Clamp(Thickness, 0, size / 2);
        sizeReference = -0.5f * size;
    }

    protected override void OnPopulateMesh(VertexHelper vertexHelper)
    {
        vertexHelper.Clear();

        if (GuideLinesEnabled)
        {
            DrawGuideLines(vertexHelper);
        }

        if (OuterLinesEnabled)
        {
            DrawLimitLine(vertexHelper, 1.0f, OuterLineColor);
        }
        // Three divisions give a step of 1/3 and rings at offsets 0, 1/3 and 2/3; offset 0
        // collapses to the center, and the full radius is drawn by the outer line.
        float innerDivision = InnerDivisions > 0 ? 1.0f / InnerDivisions : 0;
        for (int i = 0; i < InnerDivisions; ++i)
        {
            DrawLimitLine(vertexHelper, innerDivision * i, InnerLineColor);
        }

        DrawGraph(vertexHelper);
    }

    private void DrawLimitLine(VertexHelper vertexHelper, float centerOffset, Color color)
    {
        data.Reset();

        float angle = 360f / Values.Length;

        // One more step than Values.Length reaches angle 360 plus Rotation again, closing the ring
        // on its first corner.
        for (int i = 0, iMax = Values.Length + 1; i < iMax; ++i)
        {
            float cLength = sizeReference * centerOffset;
            // Adding thickness to a negative length shrinks it, so the band grows inward: size
            // 200, offset 1 and OuterThickness 5 give radii from 100 down to 95.
            float tLength = sizeReference * centerOffset + OuterThickness;

            float rad = Mathf.Deg2Rad * (i * angle + Rotation);
            data.SetBounds(cLength, tLength, rad, false);

            vertexHelper.AddUIVertexQuad(SetVbo(new[] { data.Pos0, data.Pos1, data.Pos2, data.Pos3 }, new[] { data.Uv0, data.Uv1, data.Uv2, data.Uv3 }, color));
        }
    }

    private void DrawGuideLines(VertexHelper vertexHelper)
    {
        data.Reset();

        float angle = 360f / Values.Length;

        int iMax = Values.Length + 1;
        float guideSize = sizeReference * 0.99F;   // Little less to avoid peaking out on browse
        for (int i = 0; i < iMax; ++i)
        {
            float rad = Mathf.Deg2Rad * (i * angle + Rotation);
            float cos = Mathf.Cos(rad);
            float sin = Mathf.Sin(rad);

            Vector2 end1 = new Vector2(guideSize * cos, guideSize * sin);
            // Every spoke ends at this fixed point and uses the UVs set by Reset, since no
            // SetBounds call follows it.
            Vector2 end2 = new Vector2(0.5f, 0.5f);
            vertexHelper.AddUIVertexQuad(CreateLineSegment(end1, end2));
        }
    }

    private void DrawGraph(VertexHelper vertexHelper)
    {
        data.Reset();

        float angle = 360f / Values.Length;

        for (int i = 0; i < Values.Length; ++i)
        {
            float cLength = sizeReference * Values[i];
            float tLength = sizeReference * Values[i] + Thickness;

            float rad = Mathf.Deg2Rad * (i * angle + Rotation);
            data.SetBounds(cLength, tLength, rad, Fill);

            vertexHelper.AddUIVertexQuad(SetVbo(new[] { data.Pos0, data.Pos1, data.Pos2, data.Pos3 }, new[] { data.Uv0, data.Uv1, data.Uv2, data.Uv3 }, color));
        }

        // One more quad at angle Rotation and Values[0] links the last corner back to the first,
        // so Values must not be empty.
        float firstPercent = sizeReference * Values[0];
        float firstMaxLength = sizeReference * Values[0] + Thickness;
        float firstRad = Mathf.Deg2Rad * Rotation;

        data.SetBounds(firstPercent, firstMaxLength, firstRad, Fill);

        vertexHelper.AddUIVertexQuad(SetVbo(new[] { data.Pos0, data.Pos1, data.Pos2, data.Pos3 }, new[] { data.Uv0, data.Uv1, data.Uv2, data.Uv3 }, color));
    }

    /// <summary>
    /// Offsets both ends by the segment's perpendicular scaled to half GuideThickness: (0,0) to
    /// (10,0) with thickness 5 gives corners (0,-2.5), (0,2.5), (10,2.5), (10,-2.5).
    /// </summary>
    private UIVertex[] CreateLineSegment(Vector2 point1, Vector2 point2)
    {
        Vector2 normalised = new Vector2(point1.y - point2.y, point2.x - point1.x).normalized;
        Vector2 edgeVector = normalised * GuideThickness / 2;
        Vector2[] pos = new Vector2[] { point1 - edgeVector, point1 + edgeVector, point2 + edgeVector, point2 - edgeVector };
        return SetVbo(pos, new[] { data.Uv0, data.Uv1, data.Uv2, data.Uv3 }, GuideLinesColor);

    }

    protected UIVertex[] SetVbo(Vector2[] pos, Vector2[] uvs, Color Color)
    {
        UIVertex[] vbo = new UIVertex[4];
        for (int i = 0; i < pos.Length; ++i)
        {
            var vert = UIVertex.simpleVert;
            vert.color = Color;
            vert.position = pos[i];
            vert.uv0 = uvs[i];
            vbo[i] = vert;
        }
        return vbo;
    }
}

/// <summary>
/// Holds the last inner and outer corner between SetBounds calls so each quad joins the one before.
/// It is a struct held in a field, so calls on that field change it in place.
/// </summary>
public struct GizmoPoints
{
    // Inner
    public Vector2 PrevX;
    public Vector2 PrevY;

    ///UV
    public Vector2 Uv0;
    public Vector2 Uv1;
    public Vector2 Uv2;
    public Vector2 Uv3;

    /// Position
    public Vector2 Pos0;
    public Vector2 Pos1;
    public Vector2 Pos2;
    public Vector2 Pos3;

    public void Reset()
    {
        PrevX = Vector2.zero;
        PrevY = Vector2.zero;

        Uv0 = new Vector2(0, 0);
        Uv1 = new Vector2(0, 1);
        Uv2 = new Vector2(1, 1);
        Uv3 = new Vector2(1, 0);
    }

    /// <summary>
    /// Each quad runs previous inner, new inner, new outer, previous outer; after Reset the
    /// previous corners are zero. With fill the outer corners are the center, so the quads fan out
    /// from the middle into a solid shape.
    /// </summary>
    public void SetBounds(float cLength, float tLength, float rad, bool fill)
    {
        float cos = Mathf.Cos(rad);
        float sin = Mathf.Sin(rad);

        Uv0 = new Vector2(0, 1);
        Uv1 = new Vector2(1, 1);
        Uv2 = new Vector2(1, 0);
        Uv3 = new Vector2(0, 0);

        Pos0 = PrevX;
        Pos1 = new Vector2(cLength * cos, cLength * sin);

        if (fill)
        {
            Pos2 = Vector2.zero;
            Pos3 = Vector2.zero;
        }
        else
        {
            Pos2 = new Vector2(tLength * cos, tLength * sin);
            Pos3 = PrevY;
        }

        PrevX = Pos1;
        PrevY = Pos2;
    }
}
