using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Render a line on top of a UI element at given points
/// </summary>
public class UILineRenderer : MaskableGraphic
{
    /// <summary>
    /// Width of each segment in local units; half of it goes on each side of the line.
    /// </summary>
    [SerializeField]
    private float lineThickness = 2f;

    /// <summary>
    /// Created in Awake and null until then, which OnPopulateMesh checks for.
    /// </summary>
    private List<Point> points;

    /// Proportions used with Point.Pos to determine drawing coordinates
    private float rangeXProportion;
    /// <summary>
    /// X is normalised when a point is added, but Y is normalised only when the mesh is built.
    /// </summary>
    private float rangeXMin;
    private float rangeYProportion;
    private float rangeYMin;
    private float rangeYMax;

    /// This flag is attached to the next point that gets added
    private bool nextIsBreakpoint;

    protected override void Awake()
    {
        base.Awake();

        points = new List<Point>();

        // Default ranges match stored chart point ranges
        rangeYProportion = rectTransform.rect.height;
        rangeXProportion = rectTransform.rect.width;
        rangeXMin = 0;
        rangeYMin = 0;
        rangeYMax = rangeYProportion;
    }

    /// <summary>
    /// Call this before adding points. Each x is normalised against this range when it is added, so
    /// later calls leave stored points where they are. Equal min and max make the divisor zero.
    /// </summary>
    public void SetXRange(float min, float max)
    {
        // Range of X axis is all we need, since we add points in index order
        rangeXProportion = max - min;
        rangeXMin = min;
    }

    /// <summary>
    /// Y values are stored raw, so a new range applies to every point at the next rebuild. AddPoint
    /// may widen the range further but never narrows it.
    /// </summary>
    public void SetYRange(float min, float max)
    {
        // Set our boundary conditions for adding points in
        rangeYProportion = max - min;
        rangeYMax = max;
        rangeYMin = min;
    }

    /// <summary>
    /// Points are assumed to be added in sorted order by point.X.  The display coordinates are not, and will
    /// always be calculated from the min/max X and Y boundaries provided, first by SetXRange/SetYRange, then
    /// by range extension incurred by added points -- whichever is greatest at the end.
    /// </summary>
    public void AddPoint(float x, float y)
    {
        // Only do range checks to up the min/max bounds when the points could given potentually new bounds.
        if (y > rangeYMax || y < rangeYMin)
        {
            // Expand vertical bounds if needed
            rangeYMax = Mathf.Max(rangeYMax, y);
            rangeYMin = Mathf.Min(rangeYMin, y);
            rangeYProportion = rangeYMax - rangeYMin;
        }

        // Example: with an X range of 10..30, x = 20 is stored as 0.5.
        points.Add(new Point((x - rangeXMin) / rangeXProportion, y, nextIsBreakpoint));
        // The flag applies to one point only.
        nextIsBreakpoint = false;
        SetAllDirty();
    }

    /// A breakpoint tells the renderer not to draw to or from this point
    public void AddBreakpoint()
    {
        nextIsBreakpoint = true;
    }

    public void Clear()
    {
        points.Clear();
        SetAllDirty();
    }

    public void ClearFrom(float startX)
    {
        // startX is compared with the stored normalised x, not the raw value. Each pass removes
        // one run of points at or beyond startX. The loop repeats because unsorted input can leave
        // later runs.
        int currFromIndex = points.FindIndex(x => x.Pos.x >= startX);
        while (currFromIndex != -1)
        {
            List<Point> afterFromIndex = points.Skip(currFromIndex).ToList();
            int toIndex = afterFromIndex.FindIndex(x => x.Pos.x < startX);
            toIndex = toIndex != -1 ? toIndex : points.Count - currFromIndex;
            points.RemoveRange(currFromIndex, toIndex);
            currFromIndex = points.FindIndex(x => x.Pos.x >= startX);
        }
        SetAllDirty();
    }

    /// UV up, center of point along x line
    private static readonly Vector2 UVTopCenter = new Vector2(0.5f, 0);
    /// UV down, center of point along x line
    private static readonly Vector2 UVBottomCenter = new Vector2(0.5f, 1);
    /// Since this graph renders line segments one by one, the UVs are all the same for each segment
    private static readonly Vector2[] MiddleUvs = { UVTopCenter, UVBottomCenter, UVBottomCenter, UVTopCenter };

    /// <summary>
    /// Create a new set of vertices for this line segment
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vertexHelper)
    {
        if (this.points == null)
        {
            return;
        }

        Point[] points = this.points.ToArray();
        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;
        float unitsPerPixelX = width;
        float unitsPerPixelY = height;
        float leftAnchorX = -rectTransform.pivot.x * rectTransform.rect.width;
        float lowerAnchorY = -rectTransform.pivot.y * rectTransform.rect.height;
        vertexHelper.Clear();

        // Start at 1 since the first point doesn't have a preceding line
        for (int i = 1; i < points.Length; i++)
        {
            Point point = points[i];
            // Only the segment ending at a flagged point is skipped; the segment starting from it
            // is still drawn.
            if (point.HasBreakpoint)
            {
                continue;
            }

            Vector2 lastPoint = points[i - 1].Pos;
            Vector2 currPoint = points[i].Pos;

            // The range min maps to the bottom edge and the max to the top. With a range of 0..100
            // and a height of 200, y = 25 lands 50 units above the bottom.
            float lastPointVerticalPercentage = (lastPoint.y - rangeYMin) / rangeYProportion;
            float currPointVerticalPercentage = (currPoint.y - rangeYMin) / rangeYProportion;
            lastPoint = new Vector2(lastPoint.x * unitsPerPixelX + leftAnchorX,
                                    lastPointVerticalPercentage * unitsPerPixelY + lowerAnchorY);
            currPoint = new Vector2(currPoint.x * unitsPerPixelX + leftAnchorX,
                                    currPointVerticalPercentage * unitsPerPixelY + lowerAnchorY);
            vertexHelper.AddUIVertexQuad(CreateLineSegment(lastPoint, currPoint));
        }
    }

    /// <summary>
    /// Draw between two points, creating a quad segment.
    /// This is to be called by OnPopulateMesh, adding many quads to create a single renderable mesh
    /// </summary>
    private UIVertex[] CreateLineSegment(Vector2 point1, Vector2 point2)
    {
        // This is the perpendicular of the segment direction. From (0,0) to (10,0) with thickness
        // 2, the corners are (0,-1), (0,1), (10,1) and (10,-1). Equal points give a zero normal
        // and a flat quad.
        Vector2 normalized = new Vector2(point1.y - point2.y, point2.x - point1.x).normalized;
        Vector2 edgeVector = normalized * lineThickness / 2;
        Vector2[] pos = new Vector2[] {point1 - edgeVector, point1 + edgeVector, point2 + edgeVector, point2 - edgeVector};
        return SetVbo(pos, MiddleUvs);
    }

    /// <summary>
    /// Set the position/uv/color of the given vertices.
    /// This is called by CreateLineSegment
    /// </summary>
    private UIVertex[] SetVbo(Vector2[] positions, Vector2[] uvs)
    {
        // Callers always pass four positions and four UVs; more would overrun this array.
        var vbo = new UIVertex[4];
        for (int i = 0; i < positions.Length; i++)
        {
            var vert = UIVertex.simpleVert;
            vert.color = color;
            vert.position = positions[i];
            vert.uv0 = uvs[i];
            vbo[i] = vert;
        }
        return vbo;
    }
}

public struct Point
{
    /// x in [0,1], maps to min/max defined in render (x) and rectTransform pixel height/width
    public Vector2 Pos;
    public bool HasBreakpoint;

    public Point(float x, float y, bool hasBreakpoint)
    {
        Pos = new Vector2(x, y);
        HasBreakpoint = hasBreakpoint;
    }
}
