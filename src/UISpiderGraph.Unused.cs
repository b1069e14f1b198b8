/*
 * Draws a radar chart as a UI mesh: spokes, an outer ring, evenly spaced inner rings, and a closed
 * shape whose radius on each axis is the matching entry of Values. Each ring and the shape are
 * strips of quads built by a shared UVDATA, which carries the previous corners from one Set call
 * to the next, so each strip starts with Reset and walks its axes in angle order.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class UISpiderGraph : MaskableGraphic {
    private float size = 0;
    /// <summary>
    /// Set to minus half of size, so a value of 1 reaches the rect's edge on the side opposite the
    /// plain angle direction.
    /// </summary>
    private float sizeReference = 0;
    private UVDATA data = new UVDATA();
    
    [Header("Graph")]
    public bool Fill = true;
    public float Thickness = 5;

    [Range(0, 360)]
    public float Rotation = 0;

    [Range(0,1)]
    public float[] Values = new float[3];

    [Header("Outer Line")]
    public bool OuterLinesEnabled = true;
    public float OuterThickness = 5;
    public Color OuterLineColor;
    
    [Range(0, 10)]
    [Header("Inner Web")]
    public int InnerDivisions = 0;
    public Color InnerLineColor;

    public bool GuideLinesEnabled = true;
    public float GuideThickness = 5;
    public Color GuideLinesColor;

    /// <summary>
    /// The getter indexes Values directly, so a bad index throws; the setter ignores out-of-range
    /// indices and redraws only on a valid write.
    /// </summary>
    public float this[int index]{
        get {
            return Values[index];
        }
        set
        {
            if(index < 0 || index >= Values.Length){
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
        data = new UVDATA();
    }
    protected override void OnRectTransformDimensionsChange()
    {
        UpdateSizeAndThickness();
        base.OnRectTransformDimensionsChange();
    }

    /// <summary>
    /// size becomes the smaller side, e.g. a 300 by 200 rect gives 200, so Thickness is clamped to
    /// 0..100 and sizeReference becomes -100.
    /// </summary>
    private void UpdateSizeAndThickness(){
        size = rectTransform.rect.width;
        if(rectTransform.rect.width > rectTransform.rect.height){
            size = rectTransform.rect.height;
        } else {
            size = rectTransform.rect.width;
        }
        Thickness = Mathf.Clamp(Thickness, 0, size / 2);
        sizeReference = -0.5f * size;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        if(GuideLinesEnabled){
            DrawGuideLines(vh);
        }
       
        if(OuterLinesEnabled){
            DrawLimitLine(vh, 1f, OuterLineColor);
        }
        // Inner rings sit at i / InnerDivisions starting from zero, e.g. 4 divisions give 0, 0.25,
        // 0.5 and 0.75; the ring at 1 is the outer line above.
        float innerSize = InnerDivisions > 0 ? 1f / InnerDivisions : 0f;
        for(int i = 0; i < InnerDivisions; i++){
            DrawLimitLine(vh, innerSize * i, InnerLineColor);
        }
        DrawGraph(vh);
    }

    private void DrawLimitLine(VertexHelper vh, float perc, Color limitColor){
        data.Reset();

        float rad = 360f / Values.Length;
        // One step more than the axis count: the first quad starts from the zeroed corners left by
        // Reset, and the last step returns to the first angle to close the ring.
        for(int i = 0, max = Values.Length + 1; i < max; i++){
            float l1 = sizeReference * perc;
            // Adding thickness to a negative radius moves the band inward: sizeReference -100,
            // perc 1 and thickness 5 give radii 100 to 95.
            float l2 = sizeReference * perc + OuterThickness;
            float angle = Mathf.Deg2Rad * ((float)i * rad + Rotation);
            data.Set(l1, l2, angle, false);
            vh.AddUIVertexQuad(SetVbo(new[] {data.Pos0 , data.Pos1 , data.Pos2, data.Pos3}, new[] { data.Uv0, data.Uv1, data.Uv2, data.Uv3}, limitColor));
        }
    }

    private void DrawGuideLines(VertexHelper vh){
        data.Reset();

        float rad = 360f / Values.Length;
        int max = Values.Length + 1;
        float outMax = sizeReference * 0.99f;
        for(int i = 0; i < max; i++){
            float angle = Mathf.Deg2Rad * ((float)i * rad + Rotation);
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);
            var start = new Vector2(outMax * cos, outMax * sin);
            var end = new Vector2(0.5f , 0.5f);
            vh.AddUIVertexQuad(CreateLineSegment(start, end));
        }
    }

    private void DrawGraph(VertexHelper vh){
        data.Reset();

        float rad = 360f / Values.Length;
        for(int i = 0; i < Values.Length; i++){
            float l1 = sizeReference * Values[i];
            float l2 = sizeReference * Values[i] + Thickness;
            float angle = Mathf.Deg2Rad * ((float)i * rad + Rotation);
            // With Fill, the inner corners collapse to the centre, so each quad is a wedge from
            // the centre to two neighbouring value points; without it, a band Thickness wide
            // follows the outline.
            data.Set(l1, l2, angle, Fill);
            vh.AddUIVertexQuad(SetVbo(new[] {data.Pos0 , data.Pos1 , data.Pos2, data.Pos3}, new[] { data.Uv0, data.Uv1, data.Uv2, data.Uv3}, color));
        }
        // Repeats axis 0 at the base rotation to close the shape back to its first point.
        float l11 = sizeReference * Values[0];
        float l21 = sizeReference * Values[0] + Thickness;
        float angle1 = Mathf.Deg2Rad * (Rotation);
        data.Set(l11, l21, angle1, Fill);
        vh.AddUIVertexQuad(SetVbo(new[] {data.Pos0 , data.Pos1 , data.Pos2, data.Pos3}, new[] { data.Uv0, data.Uv1, data.Uv2, data.Uv3}, color));
    }

    UIVertex[] CreateLineSegment(Vector2 point1, Vector2 point2)
    {
        var edge = new Vector2(point1.y - point2.y, point2.x - point1.x).normalized * GuideThickness / 2;

        var v1 = point1 - edge;
        var v2 = point1 + edge;
        var v3 = point2 + edge;
        var v4 = point2 - edge;

        return SetVbo(new[] { v1, v2, v3, v4 }, new[] { data.Uv0, data.Uv1, data.Uv2, data.Uv3 }, GuideLinesColor);
    }

    protected UIVertex[] SetVbo(Vector2[] vertices, Vector2[] uvs, Color color)
    {
        var vbo = new UIVertex[4];
        for (int i = 0; i < vertices.Length; i++)
        {
            var vert = UIVertex.simpleVert;
            vert.color = color;
            vert.position = vertices[i];
            vert.uv0 = uvs[i];
            vbo[i] = vert;
        }
        return vbo;
    }
}

public struct UVDATA {
    public Vector2 PrevX;
    public Vector2 PrevY;
    public Vector2 Uv0;
    public Vector2 Uv1;
    public Vector2 Uv2;
    public Vector2 Uv3;

    public Vector2 Pos0;
    public Vector2 Pos1;
    public Vector2 Pos2;
    public Vector2 Pos3;

    /// <summary>
    /// Zeroes the carried corners, so the next quad starts at the centre.
    /// </summary>
    public void Reset(){
        PrevX = Vector2.zero;
        PrevY = Vector2.zero;
        Uv0 = new Vector2(0, 0);
        Uv1 = new Vector2(0, 1);
        Uv2 = new Vector2(1, 1);
        Uv3 = new Vector2(1, 0);
    }

    /// <summary>
    /// Builds one quad from the previous call's outer and inner points (Pos0, Pos3) to this axis's
    /// points at radii l1 and l2 (Pos1, Pos2), then stores the new points for the next call.
    /// </summary>
    public void Set(float l1, float l2, float angle, bool fill){
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);
        Uv0 = new Vector2(0, 1);
        Uv1 = new Vector2(1, 1);
        Uv2 = new Vector2(1, 0);
        Uv3 = new Vector2(0, 0);
        Pos0 = PrevX;
        Pos1 = new Vector2(l1 * cos, l1 * sin);
        if(fill){
            Pos2 = Vector2.zero;
            Pos3 = Vector2.zero;
        }else{
            Pos2 = new Vector2(l2 * cos, l2 * sin);
            Pos3 = PrevY;
        }
        PrevX = Pos1;
        PrevY = Pos2;
    }
}
