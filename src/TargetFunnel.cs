/*
 * Builds a funnel mesh from a list of time-stamped lower and upper limits. CalculateMesh first
 * fills out the list with InterpolateFunnel, which inserts cubic-interpolated points between
 * neighbours. It then turns each point into two vertices, upper then lower: x comes from time and
 * y from the scaled limit. FunnelGenerator builds the mesh from that vertex array. SetVisible only
 * toggles the renderer.
 */
using UnityEngine;
using Drasaren.DSPUtilities;
using Drasaren.WelEvaluator;
using System.Collections.Generic;

public class TargetFunnel : MonoBehaviour {

    public MeshFilter FunnelMeshFilter;
    public Vector3[] Points;
    public MeshRenderer FunnelMeshRenderer;

    /// <summary>
    /// Each gap between two distinct times is split into this many segments, which adds two points
    /// per gap.
    /// </summary>
    private const int InterPolationFactor = 3;

    public void SetVisible(bool visible)
    {
        // show or hide the mesh renderer
        if (FunnelMeshRenderer != null)
        {
            FunnelMeshRenderer.enabled = visible;
            // The sorting order is set to 1 on every call, whether the mesh is shown or hidden.
            FunnelMeshRenderer.sortingOrder = 1;
        }
    }

    public void CalculateMesh(float timeConverter, List<FunnelPoint> funnel, float scaleCoeff)
    {    
        // The capacity assumes every gap is split; with 5 input points and factor 3 it is 13. An
        // empty funnel makes the capacity -2, which the List constructor rejects.
        var interpolatedFunnel = new List<FunnelPoint>((funnel.Count - 1) * InterPolationFactor + 1);
        InterpolateFunnel(ref interpolatedFunnel, funnel, InterPolationFactor);

        Points = new Vector3[2 * interpolatedFunnel.Count];
        
        // create the mesh
        for (int i = 0; i < interpolatedFunnel.Count; i++)
        {
            // Each time is divided by the last point's time, so x runs from 0 to 0.9 times
            // timeConverter. For example, with a last time of 1000 ms and timeConverter 10, a
            // point at 500 ms lands at x 4.5.
            Points[2 * i] = new Vector3(timeConverter * (float)interpolatedFunnel[i].time.TotalMilliseconds / (float)interpolatedFunnel[interpolatedFunnel.Count-1].time.TotalMilliseconds * 0.9f, scaleCoeff * interpolatedFunnel[i].limitAbove, 0);
            Points[2 * i + 1] = new Vector3(timeConverter * (float)interpolatedFunnel[i].time.TotalMilliseconds / (float)interpolatedFunnel[interpolatedFunnel.Count-1].time.TotalMilliseconds * 0.9f, scaleCoeff * interpolatedFunnel[i].limitBelow, 0);
        }
        Mesh mesh = FunnelGenerator.CreateMesh(Points);

        // update the mesh in the mesh filter
        if (FunnelMeshFilter != null)
        {
            FunnelMeshFilter.mesh = mesh;
        }
    }

    public void InterpolateFunnel(ref List<FunnelPoint> interpolated, List<FunnelPoint> funnel, int steps)
    {
        // Each pass adds the current point and steps-1 interpolated points toward the next one;
        // the final input point is added after the loop.
        for (int f1Index = 0; f1Index < funnel.Count - 1; f1Index++)
        {
            // Within a run of points that share a time, only the last point is kept, and it
            // becomes the start of the next gap.
            if (funnel[f1Index].time == funnel[f1Index + 1].time)
            {
                continue;
            }
            // take previous and next once too
            int prevIndex = f1Index;

            // Starting at the current point, this walks back past points with the same time to
            // find a distinct earlier neighbour for the cubic, stopping at index 0.
            while (prevIndex > 0 && funnel[prevIndex].time == funnel[f1Index].time)
            {
                prevIndex--;
            }

            int nextIndex = f1Index + 1;

            // This walks forward past points that share the next point's time, stopping at the
            // last index.
            while (nextIndex < funnel.Count - 1 && funnel[nextIndex].time == funnel[f1Index + 1].time)
            {
                nextIndex++;
            }

            var prevPoint = funnel[prevIndex];
            var currentPoint = funnel[f1Index];
            var nextPoint = funnel[f1Index + 1];
            var afterNext = funnel[nextIndex];

            interpolated.Add(new FunnelPoint(currentPoint.time, currentPoint.limitBelow, currentPoint.limitAbove));

            // At either end, the missing outer neighbour is extrapolated linearly; for example,
            // limits 2 and 5 give a virtual earlier value of 2*2-5 = -1.
            float prevnextLimitBelow = f1Index > 0 ? prevPoint.limitBelow : 2*currentPoint.limitBelow - nextPoint.limitBelow;
            float nextNextLimitBelow = f1Index < funnel.Count - 2 ? afterNext.limitBelow : 2 * nextPoint.limitBelow - currentPoint.limitBelow;
            float prevnextLimitAbove = f1Index > 0 ? prevPoint.limitAbove : 2 * currentPoint.limitAbove - nextPoint.limitAbove;
            float nextNextLimitAbove = f1Index < funnel.Count - 2 ? afterNext.limitAbove : 2 * nextPoint.limitAbove - currentPoint.limitAbove;
            

            for (int subStep = 1; subStep < steps; subStep++)
            {
                float interpParam = (float)subStep / steps;
                float limitBelow = Interpolation.CubicInterpolation(prevnextLimitBelow, currentPoint.limitBelow, nextPoint.limitBelow, nextNextLimitBelow, interpParam);
                float limitAbove = Interpolation.CubicInterpolation(prevnextLimitAbove, currentPoint.limitAbove, nextPoint.limitAbove, nextNextLimitAbove, interpParam);
                // The new times are spaced evenly within the gap; with steps 3 they sit one third
                // and two thirds of the way along.
                interpolated.Add(new FunnelPoint(currentPoint.time + (nextPoint.time - currentPoint.time).ScaleBy(interpParam), limitBelow, limitAbove));
            }            
        }

        // This add runs in every case, so a single-point funnel, where the loop does nothing,
        // still returns its one point.
        interpolated.Add(new FunnelPoint(funnel[funnel.Count - 1].time, funnel[funnel.Count - 1].limitBelow, funnel[funnel.Count - 1].limitAbove));
    }
}
