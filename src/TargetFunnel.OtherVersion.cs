/*
 * Turns a list of FunnelPoints, each a time with lower and upper limits, into a triangle-strip
 * mesh. CalculateMesh first passes the list through InterpolateFunnel, which adds two
 * cubic-interpolated points inside each segment. It then makes an upper and a lower vertex for
 * every point. The vertices are kept in Points and handed to MeshCreation, and the mesh goes to
 * FunnelMeshFilter if one is assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using Drasaren.WelEvaluator;
using Drasaren.DSPUtilities;
using ElroMex.Utils.Unity;

public class TargetFunnel : MonoBehaviour
{
	/// <summary>Number of interpolated segments between two funnel points.</summary>
	private const int InterPolationFactor = 3;

	public MeshFilter FunnelMeshFilter;

	public Vector3[] Points;

	public MeshRenderer FunnelMeshRenderer;

	public void SetVisible(bool visible)
	{
		if (FunnelMeshRenderer != null)
		{
			this.FunnelMeshRenderer.enabled = visible;
			// Sorting order is set to 1 on every call, whether showing or hiding.
			this.FunnelMeshRenderer.sortingOrder = 1;
		}
	}

	public void CalculateMesh(float multiplierPerSecond, List<FunnelPoint> funnelPoints, float pixelsPerUnit)
	{
		// When all times differ, three points per segment plus the last: 4 inputs give 10. An
		// empty list makes this capacity negative, which the List constructor rejects.
		List<FunnelPoint> interpolatedPoints = new List<FunnelPoint>((funnelPoints.Count - 1) * InterPolationFactor + 1);
		InterpolateFunnel(ref interpolatedPoints, funnelPoints, InterPolationFactor);

		Points = new Vector3[2 * interpolatedPoints.Count];

		for (int i = 0; i < interpolatedPoints.Count; i++)
		{
			// Time is divided by the last point's time, so x runs from 0 to 0.9 ×
			// multiplierPerSecond. With a multiplier of 100, 500 ms of 1000 ms gives 45.
			Points[2 * i + 0] = new Vector3((multiplierPerSecond * (float)(interpolatedPoints[i].time.TotalMilliseconds)) / (float)(interpolatedPoints[interpolatedPoints.Count - 1].time.TotalMilliseconds) * 0.9f, pixelsPerUnit * interpolatedPoints[i].limitAbove, 0.0f);
			Points[2 * i + 1] = new Vector3((multiplierPerSecond * (float)(interpolatedPoints[i].time.TotalMilliseconds)) / (float)(interpolatedPoints[interpolatedPoints.Count - 1].time.TotalMilliseconds) * 0.9f, pixelsPerUnit * interpolatedPoints[i].limitBelow, 0.0f);
		}

		Mesh funnelMesh = MeshCreation.CreateMeshWithUniformTriangleStrip(Points);

		if (FunnelMeshFilter != null)
		{
			FunnelMeshFilter.mesh = funnelMesh;
		}
	}

	public void InterpolateFunnel(ref List<FunnelPoint> newPoints, List<FunnelPoint> funnelPoints, int interpolationFactor)
	{
		float belowTangent1, belowTangent2, belowResult, aboveTangent1, aboveTangent2, aboveResult, factor;
		for (int i = 0; i < funnelPoints.Count - 1; i++)
		{
			// Zero-length segments are skipped, so among points sharing a time only the last one's
			// limits survive.
			if (funnelPoints[i].time == funnelPoints[i + 1].time) continue;

			// Find point index before last with strange time
			int startIndex = i;
			while (startIndex > 0 && funnelPoints[startIndex].time == funnelPoints[i].time) startIndex--;

			// Find point index after 
			int endIndex = i + 1;
			while (endIndex < funnelPoints.Count - 1 && funnelPoints[endIndex].time == funnelPoints[i + 1].time) endIndex++;

			// p0 and p3 are the nearest points whose times differ from p1 and p2, or the list's
			// first and last entries.
			FunnelPoint p0 = funnelPoints[startIndex];
			FunnelPoint p1 = funnelPoints[i];
			FunnelPoint p2 = funnelPoints[i + 1];
			FunnelPoint p3 = funnelPoints[endIndex];

			// add point (cubic parameter t=0)
			newPoints.Add(new FunnelPoint(p1.time, p1.limitBelow, p1.limitAbove));

			// Calculate variables for cubic interpolation
			belowTangent1 = (i > 0) ? p0.limitBelow : 2 * p1.limitBelow - p2.limitBelow;
			// On the first and last segments the outer value is mirrored: p1 at 2 and p2 at 4 give
			// 0.
			belowTangent2 = (i < funnelPoints.Count - 2) ? p3.limitBelow : 2 * p2.limitBelow - p1.limitBelow;
			aboveTangent1 = (i > 0) ? p0.limitAbove : 2 * p1.limitAbove - p2.limitAbove;
			aboveTangent2 = (i < funnelPoints.Count - 2) ? p3.limitAbove : 2 * p2.limitAbove - p1.limitAbove;

			// add interpolated points between cubic params 0...1
			for (int n = 1; n < interpolationFactor; n++)
			{
				factor = (float)n / interpolationFactor;
				belowResult = Interpolation.CubicInterpolation(belowTangent1, p1.limitBelow, p2.limitBelow, belowTangent2, factor);
				aboveResult = Interpolation.CubicInterpolation(aboveTangent1, p1.limitAbove, p2.limitAbove, aboveTangent2, factor);
				newPoints.Add(new FunnelPoint(p1.time + (p2.time - p1.time).ScaleBy(factor), belowResult, aboveResult));
			}
		}
		// The last input is always appended; for a single-point list it is the only output.
		newPoints.Add(new FunnelPoint(funnelPoints[funnelPoints.Count - 1].time, funnelPoints[funnelPoints.Count - 1].limitBelow, funnelPoints[funnelPoints.Count - 1].limitAbove));
	}
}
