/*
 * Samples the assigned curve at evenly spaced times from its first key to its last, shifts each
 * point by curveOffset, and builds a segment mesh of the given thickness from those points;
 * SetCurve stores the curve and rebuilds the mesh at once.
 */
using UnityEngine;

public class BendTrajectory : MonoBehaviour
{
	public MeshFilter meshFilter;
	public int sampleCount = 10;
	public Vector3[] points;

	public AnimationCurve curve;
	public float thickness;
	public MeshRenderer meshRenderer;
	public Vector3 curveOffset;

	public void SetCurve(AnimationCurve curve)
	{
		this.curve = curve;
		CalculateMesh();
	}

	public void SetVisible(bool visible)
	{
		if (meshRenderer != null)
		{
			meshRenderer.enabled = visible;
		}
	}

	void CalculateMesh()
	{
		var keys = curve.keys.Length;
		var startTime = curve.keys[0].time;
		var endTime = curve.keys[keys - 1].time;

		// With sampleCount 10 and keys at times 0 and 1, delta is 1/9, so samples land at 0, 1/9,
		// and so on up to 1.
		var delta = (endTime - startTime) / (sampleCount - 1);

		points = new Vector3[sampleCount];

		var sampleTime = startTime;
		for (var i = 0; i < sampleCount; i++)
		{
			points[i] = new Vector3(sampleTime + curveOffset.x, curve.Evaluate(sampleTime) + curveOffset.y, 0f + curveOffset.z);
			sampleTime += delta;
		}

		meshFilter.mesh = MeshHelper.GenerateSegments(points, thickness);
	}
}
