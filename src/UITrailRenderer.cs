/*
 * Draws a trail in UI space from points added over time, keeping only the newest trailLength
 * points. AddPoint and Clear mark the graphic dirty, so OnPopulateMesh rebuilds the mesh. The
 * rebuild smooths the points through a Spline once there are more than three of them. It then maps
 * them into the rect and turns each consecutive pair into a quad lineThickness wide. Joints
 * between quads are filled with an extra quad, and its corners are pulled to a miter point when
 * the turn allows it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITrailRenderer : MaskableGraphic
{
    /// <summary>
    /// The UVs keep u at the texture's horizontal center and run v from 0 on one edge of the line
    /// to 1 on the other, so the texture is sampled only across the thickness.
    /// </summary>
    static readonly Vector2 UVTopCenter = new Vector2(0.5f, 0f);
    static readonly Vector2 UVBottomCenter = new Vector2(0.5f, 1f);

    /// <summary>
    /// The order matches CreateLineSegment: the two minus-perpendicular corners get v 0 and the two
    /// plus-side corners get v 1.
    /// </summary>
    static readonly Vector2[] MiddleUvs =
    {
        UVTopCenter,
        UVBottomCenter,
        UVBottomCenter,
        UVTopCenter,
    };

    const float MinBevelNiceJoin = 30f * Mathf.Deg2Rad;

    List<Vector2> points;

    [SerializeField]
    float lineThickness = 2;
    [SerializeField]
    int trailLength = 200;
    [SerializeField]
    int bezierSegmentsPerCurve = 30;

    protected override void Awake()
    {
        base.Awake();
        points = new List<Vector2>();
    }
    public void AddPoint(float x, float y)
    {
        points.Add(new Vector2(x, y));

        // The oldest points are dropped from the front. With trailLength 200, adding the 201st
        // point removes index 0.
        var overflowCount = points.Count - trailLength;
        if (overflowCount > 0) {
            for (int i = 0; i < overflowCount; i++)
                points.RemoveAt(0);
        }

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
        {
            return;
        }

        var linePoints = points.ToArray();
        // Smoothing needs at least four control points. With three or fewer, the raw points are
        // drawn as straight segments, and with fewer than two no segment is drawn.
        if (linePoints.Length > 3)
        {
            var bezier = new Spline();
            bezier.SetControlPoints(linePoints);
            bezier.SegmentsPerCurve = bezierSegmentsPerCurve; // how smooth is the curve in 0 - inf?
            var bp = bezier.GetDrawingPoints0();
            linePoints = bp.ToArray();
        }

        var sizeX = rectTransform.rect.width; // retrieve width and height of the rectTransform
        var sizeY = rectTransform.rect.height;
        // Points are fractions of the rect. With width 100 and pivot x 0.5, x 0 maps to -50 and x
        // 1 maps to 50 in local space.
        var offsetX = -rectTransform.pivot.x * rectTransform.rect.width; // retrieve transform dimensions
        var offsetY = -rectTransform.pivot.y * rectTransform.rect.height;

        vh.Clear();

        List<UIVertex[]> segments = new List<UIVertex[]>();

        for (int i = 1; i < linePoints.Length; i++)
        {
            var p1 = linePoints[i - 1];
            var p2 = linePoints[i];

            p1 = new Vector2(p1.x * sizeX + offsetX, p1.y * sizeY + offsetY); // draw at same offset of graphic
            p2 = new Vector2(p2.x * sizeX + offsetX, p2.y * sizeY + offsetY);

            segments.Add(CreateLineSegment(p1, p2));
        }

        for (int i = 0; i < segments.Count; i++)
        {
            if (i < segments.Count - 1)
            {
                // vectors from start to end of current line segment
                var vec1 = segments[i][1].position - segments[i][2].position;
                var vec2 = segments[i + 1][2].position - segments[i + 1][1].position;

                // vec1 points backward along segment i and vec2 points forward along the next
                // segment. A straight continuation therefore gives 180° and m near 0, while a
                // right-angle turn gives 90° and m = lineThickness / 2.
                var angle = Vector2.Angle(vec1, vec2) * Mathf.Deg2Rad;
                // positive or negative rotation, sign of z axis
                var sign = Mathf.Sign(Vector3.Cross(vec1.normalized, vec2.normalized).z);
                // distance between vertek and intersection of adjacent miter
                var m = lineThickness / (2 * Mathf.Tan(angle / 2));

                // calculate both inner and outer edges, doesn't matter which is actually inner or outer,
                // the shape will work out the same anyway
                var miterPointA = segments[i][2].position - vec1.normalized * m * sign;
                var miterPointB = segments[i][3].position + vec1.normalized * m * sign;

                // The miter only moves the corners when it stays within half of both segments and
                // the angle exceeds 30°. Otherwise the join stays a plain bevel.
                if (m < vec1.magnitude / 2 && m < vec2.magnitude / 2 && angle > MinBevelNiceJoin)
                {
                    if (sign < 0)
                    {
                        segments[i][2].position = miterPointA;
                        segments[i + 1][1].position = miterPointA;
                    }
                    else
                    {
                        segments[i][3].position = miterPointB;
                        segments[i + 1][0].position = miterPointB;
                    }
                }

                // The joint quad is always added. When a miter has moved two of its corners onto
                // the same point, it degenerates into a triangle.
                var bevelQuad = new[] { segments[i][2], segments[i][3], segments[i + 1][0], segments[i + 1][1] };
                vh.AddUIVertexQuad(bevelQuad);
            }

            // add segments
            vh.AddUIVertexQuad(segments[i]);
        }
    }

    /// <summary>
    /// v1 and v2 sit on either side of p1, and v3 and v4 on either side of p2, offset by half the
    /// thickness. If p1 equals p2, the perpendicular is zero and the quad collapses to a point.
    /// </summary>
    UIVertex[] CreateLineSegment(Vector2 p1, Vector2 p2)
    {
        // get direction vector between points, calculate normalized oppotite vector to get the correct (counter)rotation
        var perpendicular = new Vector2(p1.y - p2.y, p2.x - p1.x).normalized * (lineThickness / 2);

        var v1 = p1 - perpendicular;
        var v2 = p1 + perpendicular;
        var v3 = p2 + perpendicular;
        var v4 = p2 - perpendicular;

        return SetVbo(new[] { v1, v2, v3, v4 }, MiddleUvs);
    }

    UIVertex[] SetVbo(Vector2[] vertices, Vector2[] uvs)
    {
        // Every vertex takes the graphic's color. The array is fixed at four entries, which
        // matches the four-vertex quads passed in.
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
