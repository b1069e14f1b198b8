/*
 * Draws a line graph as a UI mesh: each point's x is divided by the X range when it is added,
 * while y is stored raw and scaled to the Y range, which grows to fit every point, only when the
 * mesh is rebuilt. On rebuild, consecutive points become 8-unit-thick quads, and neighbouring
 * quads are bridged by a join quad whose inner corner is trimmed on sharp turns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
 
public class UILineRenderer : MaskableGraphic
{
    
    private static readonly Vector2 UVTopCenter = new Vector2(0.5f, 0);
    private static readonly Vector2 UVBottomCenter = new Vector2(0.5f, 1);
    /// <summary>
    /// Every quad samples the horizontal centre of the texture; in CreateLineSegment's corner
    /// order, corners on the minus-edge side get v 0 and those on the plus-edge side get v 1.
    /// </summary>
    private static readonly Vector2[] MiddleUvs = new[] { UVTopCenter, UVBottomCenter, UVBottomCenter, UVTopCenter };
    
    private const float MinBevelNiceJoin = 30 * Mathf.Deg2Rad;
    private const float PointJoinThreshold = 3;
    private const float LineThickness = 8;
    private const int BezierSegmentsPerCurve = 40;

    public bool IgnoreLineBreaks { get; set; }

    private List<Vector2> points;
    private float rangeXProportion;
    private float rangeXMin;
    private float rangeYProportion;
    private float rangeYMin;
    private float rangeYMax;

    protected override void Awake()
    {
        base.Awake();

        points = new List<Vector2>();
        rangeYProportion = rectTransform.rect.height;
        rangeXProportion = rectTransform.rect.width;
        rangeXMin = 0;
        rangeYMin = 0;
        rangeYMax = rangeYProportion;
    }

    public float LastRelativePosition { get; set; }

    public void SetXRange(float min, float max)
    {
        // Only points added afterwards use this range, since AddPoint stores x already divided by
        // it; y is stored raw, so SetYRange affects every point on the next rebuild.
        rangeXProportion = (max - min);
        rangeXMin = min;
    }
    public void SetYRange(float min, float max)
    {
        rangeYProportion = (max - min);
        rangeYMax = max;
        rangeYMin = min;
    }

    public void AddPoint(float x, float y)
    {
        // Widen the Y range to take in y, e.g. a 0..100 range and y 150 give max 150 and
        // proportion 150.
        if (y > rangeYMax || y < rangeYMin) {
            rangeYMax = Mathf.Max(rangeYMax, y);
            rangeYMin = Mathf.Min(rangeYMin, y);
            rangeYProportion = rangeYMax - rangeYMin;
        }
        points.Add(new Vector2((x - rangeXMin) / rangeXProportion, y));
        SetAllDirty();
    }

    public void Clear()
    {
        points.Clear();
        SetAllDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        if (points == null)
            return;

        Vector2[] ps = points.ToArray();

		// With more than three points, the drawn points are those the Spline returns at 40
		// segments per curve; three or fewer are drawn as straight segments.
		if (ps.Length > 3) {
			var spline = new Spline ();
			
			spline.SetControlPoints (ps);
			spline.SegmentsPerCurve = BezierSegmentsPerCurve;
			
			List<Vector2> splinePointList = spline.GetDrawingPoints0();
			//convert back from list to array of points
			ps = splinePointList.ToArray ();
		}

        float w = rectTransform.rect.width;
        float h = rectTransform.rect.height;

        // Moves the origin from the pivot to the rect's lower-left corner, e.g. pivot 0.5 and
        // width 200 map x 0.25 to 50 - 100 = -50.
        float offsetX = -rectTransform.pivot.x * rectTransform.rect.width;
        float offsetY = -rectTransform.pivot.y * rectTransform.rect.height;

        vh.Clear();

        var segments = new List<UIVertex[]>();

        for (var i = 1; i < ps.Length; i++)
        {
            Vector2 prev = ps[i - 1];
            Vector2 cur = ps[i];

            var prevRelativeYValue = (prev.y - rangeYMin) / rangeYProportion;
            var curRelativeYValue = (cur.y - rangeYMin) / rangeYProportion;

            // Compute the new Vector2.
            prev = new Vector2(prev.x * w + offsetX, prevRelativeYValue * h + offsetY);
            cur = new Vector2(cur.x * w + offsetX, curRelativeYValue * h + offsetY);

            LastRelativePosition = curRelativeYValue;

            segments.Add(CreateLineSegment(prev, cur));
        }

        for (var i = 0; i < segments.Count; i++)
        {
            if (i < segments.Count - 1)
            {
                // v1 runs backward along segment i's plus-edge side and v2 forward along the next
                // segment's, so a straight continuation gives 180 degrees.
                var v1 = segments[i][1].position - segments[i][2].position;
                var v2 = segments[i + 1][2].position - segments[i + 1][1].position;

                var distance = Mathf.Abs(v2.x - v1.x);

                // A large difference in x counts as a break in the line, and both trimming and the
                // join quad are skipped for this pair.
                if (distance > PointJoinThreshold && !IgnoreLineBreaks)
                    continue;
                
                var angle = Vector2.Angle(v1, v2) * Mathf.Deg2Rad;
                var sign = Mathf.Sign(Vector3.Cross(v1.normalized, v2.normalized).z);
                // Length to trim on the inner side: at 90 degrees cut = 8 / (2 * tan 45°) = 4, and
                // near 180 degrees it falls toward zero.
                float cut = LineThickness / (2 * Mathf.Tan(angle / 2));

                var p = segments[i][2].position - v1.normalized * cut * sign;
                var p2 = segments[i][3].position + v1.normalized * cut * sign;

                // Trim only if the cut fits within half of each segment and the segments do not
                // nearly fold back; the cross product's sign picks the inner side, and both
                // segments then share the moved vertex.
                if (cut < v1.magnitude / 2 && cut < v2.magnitude / 2 && angle > MinBevelNiceJoin)
                {
                    if (sign < 0)
                    {
                        segments[i][2].position = p;
                        segments[i + 1][1].position = p;
                    }
                    else
                    {
                        segments[i][3].position = p2;
                        segments[i + 1][0].position = p2;
                    }
                }

                //Add the join. 
                var join = new[] { segments[i][2], segments[i][3], segments[i + 1][0], segments[i + 1][1] };
                vh.AddUIVertexQuad(join);
            }

            //Add each segment.
            vh.AddUIVertexQuad(segments[i]);
        }
    }


    UIVertex[] CreateLineSegment(Vector2 point1, Vector2 point2)
    {
        // Unit normal of the segment, scaled to half of LineThickness (4 units).
        var edge = new Vector2(point1.y - point2.y, point2.x - point1.x).normalized * LineThickness / 2;

        var v1 = point1 - edge;
        var v2 = point1 + edge;
        var v3 = point2 + edge;
        var v4 = point2 - edge;

        return SetVbo(new[] { v1, v2, v3, v4 }, MiddleUvs);
    }

    UIVertex[] SetVbo(Vector2[] vertices, Vector2[] uvs)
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
