using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Smooths a polyline for drawing (UILineRenderer): the control points are read as cubic Bézier
/// curves that share their end points (points 0-3 make the first curve, 3-6 the next, ...); each
/// curve is sampled at SegmentsPerCurve steps. Points left over after the last whole curve are
/// appended as they are.
/// </summary>
public class Spline
{
    private Vector2[] controlPoints = new Vector2[0];

    public int SegmentsPerCurve { get; set; }

    public Spline()
    {
        SegmentsPerCurve = 10;
    }

    public void SetControlPoints(Vector2[] points)
    {
        controlPoints = points ?? new Vector2[0];
    }

    public List<Vector2> GetDrawingPoints0()
    {
        var result = new List<Vector2>();
        int segments = Mathf.Max(1, SegmentsPerCurve);
        int curves = controlPoints.Length >= 4 ? (controlPoints.Length - 1) / 3 : 0;
        for (int c = 0; c < curves; c++)
        {
            int i = c * 3;
            // The first point of every curve after the first is the last point of the one before.
            for (int s = c == 0 ? 0 : 1; s <= segments; s++)
            {
                result.Add(Evaluate(controlPoints[i], controlPoints[i + 1], controlPoints[i + 2], controlPoints[i + 3], (float)s / segments));
            }
        }
        for (int i = curves == 0 ? 0 : curves * 3 + 1; i < controlPoints.Length; i++)
        {
            result.Add(controlPoints[i]);
        }
        return result;
    }

    private static Vector2 Evaluate(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
    {
        float u = 1f - t;
        return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
    }
}
