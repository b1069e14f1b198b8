/*
 * Samples an AnimationCurve at evenly spaced times from its first to its last key, adds
 * curveOffset, and builds a line mesh of the given thickness through those points. SetCurve stores
 * the curve and rebuilds the mesh immediately.
 */
using UnityEngine;
using Utils;

public class BendTrajectory : MonoBehaviour {

	public MeshFilter meshFilter;

	public Vector3[] points;
	public AnimationCurve curve;
	public float thickness;

	public MeshRenderer meshRenderer;

	public Vector3 curveOffset;

	public int sampleCount = 10;

	public void SetCurve(AnimationCurve curve)
	{
		this.curve = curve;
		CalculateMesh();
	}

	public void SetVisible (bool val) {

		if (meshRenderer != null)
		{
			meshRenderer.enabled = val;
		}
	}

	void CalculateMesh()
	{
		int lenFunction = curve.keys.Length;

		float start = curve.keys[0].time;
		float end = curve.keys[lenFunction - 1].time;

		// The samples include both ends. Keys at 0 and 1 with 5 samples give a step of 0.25, so
		// the curve needs at least one key and sampleCount must be above 1.
		float step = (end - start) / ((float)sampleCount - 1f);

		points = new Vector3[sampleCount];

		float t = start;
		for (int i = 0; i < sampleCount; i++)
		{
			points[i] = new Vector3(t + curveOffset.x, curve.Evaluate(t) + curveOffset.y, curveOffset.z);
			t += step;
		}

		meshFilter.mesh = MeshExtensions.BuildTriangleMeshLines(points, thickness);
	}
}
