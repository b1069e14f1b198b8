/*
 * Scores chroma frames against chord templates to pick one chord kind and root. Each frame from
 * GetHarmony goes through ProcessChroma, which caps its 12 values, removes a noise floor,
 * normalizes the result and blends it into smoothedChroma. The smoothed vector is then circularly
 * correlated with every template into one flat score array, laid out as template index × 12 +
 * root. GetHarmony sums these arrays over all frames and decodes the best index. smoothedChroma is
 * the only state kept between frames and between calls; the other arrays are reused scratch
 * buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using Drasaren.VectorToolsAPI;
using Drasaren.WelEvaluator;
using UnityEngine;

// Calculates a harmony from WelEvaluator.Chroma objects
public class ChromaHarmonyConverter
{
	const int PitchClassCount = 12;

	float chromaNormalizationThreshold = 1f;
	float smoothingFactor = 0.5f;
	float averageScale = 1f;
	float noiseFloorScale = 0.5f;
	float confidenceThreshold = 0.5f;

	float[] chromaBuffer;
	float[] smoothedChroma;
	float[] correlations;
	List<ChordTemplate> chordTemplates;
	float[] templateCorrelations;
	float[] sortedChroma = new float[12];

	class ChordTemplate
	{
		public IList<float> PitchClassWeights { get; set; }
		public MusicXMLUtils.Structure.KindValue Type;

		public ChordTemplate(IList<float> pitchClassWeights, MusicXMLUtils.Structure.KindValue type)
		{
			PitchClassWeights = pitchClassWeights;
			Type = type;
		}
	}

	public ChromaHarmonyConverter()
	{
		chromaBuffer = new float[PitchClassCount];
		smoothedChroma = new float[PitchClassCount];
		chordTemplates = new List<ChordTemplate>();
		chordTemplates.Add(new ChordTemplate(new float[]{0.3f,	0,		0, 		0, 	0.4f,	0, 		0,  0.3f, 	0,		0, 		0, 		0}, MusicXMLUtils.Structure.KindValue.Major));
		chordTemplates.Add(new ChordTemplate(new float[]{0.3f,	0,		0, 		0.4f, 	0,		0, 		0,  0.3f, 	0,		0, 		0, 		0}, MusicXMLUtils.Structure.KindValue.Minor));

		// Buffer sizes come from the templates: 2 templates of 12 weights give 24 scores in
		// correlations and 12 in templateCorrelations. The first template must have 12 weights,
		// because CircularCorrelate requires that length to equal smoothedChroma's.
		var numClasses = chordTemplates[0].PitchClassWeights.Count;
		var complsLength = chordTemplates.Count * numClasses;
		correlations = new float[complsLength];
		templateCorrelations = new float[numClasses];
	}

	public Harmony GetHarmony(IEnumerable<Chroma> chromas)
	{
		var length = correlations.Length;
		// Created fresh on each call, so scores never carry over between calls; with no frames it
		// stays all zero and the method returns null.
		var corrOverRecord = new float[length];

		foreach (var chroma in chromas)
		{
			ProcessChroma(chroma);
			VectorAPI.ElementWiseAdd(correlations.Range(0, length), corrOverRecord.Range(0, length));
		}

		var maxIndex = VectorAPI.FindMaxValueIndex(corrOverRecord.Range(0, length));
		if (corrOverRecord[maxIndex] > 0f)
		{
			// We found a harmony
			return new Harmony(GetKind(maxIndex), null, null) { RootPitch = MusicScore.Utilities.GetPitchForMidiNote((int)GetPitchClass(maxIndex), true) };
		}

		// No harmony found
		return null;
	}

	int? ProcessChroma(Chroma chroma)
	{

		var dataArray = chroma.Data;

		Array.Copy(dataArray, chromaBuffer, PitchClassCount);

		var clampValue = GetClampValue(chromaBuffer);
		VectorAPI.ClampVectorAbove(chromaBuffer.Range(0, PitchClassCount), clampValue);

		// Find the noise floor
		var chromaSum = VectorAPI.SumOfElements(chromaBuffer.Range(0, PitchClassCount));
		// With noiseFloorScale 0.5 the floor is half the mean: a frame summing to 6 has mean 0.5
		// and floor 0.25.
		var noiseFloor = noiseFloorScale * chromaSum / PitchClassCount;

		// Subtract noise floor and clamp at zero.
		VectorAPI.AddScalarToVector(chromaBuffer.Range(0, PitchClassCount), -noiseFloor);
		VectorAPI.ClampVectorBelow(chromaBuffer.Range(0, PitchClassCount), 0f);

		Normalize(chromaBuffer, chromaNormalizationThreshold);

		Smooth(smoothedChroma, chromaBuffer, smoothingFactor);

		var offset = 0;

		for (int i = 0; i < chordTemplates.Count; i++)
		{
			CircularCorrelate(smoothedChroma, chordTemplates[i].PitchClassWeights, templateCorrelations);
			Array.Copy(templateCorrelations, 0, correlations, offset, templateCorrelations.Length);
			offset += templateCorrelations.Length;
		}

		// Subtracting the mean of all scores and clamping at zero keeps only above-average
		// template positions. The 0.1 floor in the following Normalize divides a peak below 0.1 by
		// 0.1, so that peak does not become exactly 1.
		float totalSum = VectorAPI.SumOfElements(correlations.Range(0, correlations.Length));
		var averageSum = totalSum / correlations.Length;
		averageSum *= averageScale;
		VectorAPI.AddScalarToVector(correlations.Range(0, correlations.Length), -averageSum);
		VectorAPI.ClampVectorBelow(correlations.Range(0, correlations.Length), 0f);

		Normalize(correlations, 0.1f);

		return GetConfidentIndex(correlations, confidenceThreshold);

	}

	static PitchClass GetPitchClass(int index)
	{
		// Index 14 gives pitch class 2 (14 % 12).
		return (PitchClass)(index % PitchClassCount);
	}

	// Returns what kind type the input number maps to
	MusicXMLUtils.Structure.KindValue GetKind(int index)
	{
		// Index 14 gives template 1 (14 / 12), the minor template.
		var templateIndex = index / PitchClassCount;
		return chordTemplates[templateIndex].Type;
	}

	float GetClampValue(float[] values)
	{
		// An ascending sort puts the largest value at 11 and the second largest at 10. When the
		// two largest sit 7 or 5 bins apart (for example, the highest at 0 and the second at 7 or
		// 5), the third largest is returned; otherwise the second largest is. Positions are found
		// with IndexOf in chromaBuffer, so among equal values the first match wins.
		Array.Copy(values, sortedChroma, PitchClassCount);
		Array.Sort(sortedChroma);
		float val2Clamp = sortedChroma[10];
		var highestIndex = Array.IndexOf(chromaBuffer, sortedChroma[11]);
		var secondHighestIndex = Array.IndexOf(chromaBuffer, sortedChroma[10]);
		if ((highestIndex + 7) % PitchClassCount == secondHighestIndex || (highestIndex + 5) % PitchClassCount == secondHighestIndex)
		{
			val2Clamp = sortedChroma[9];
		}

		return val2Clamp;
	}

	static void Smooth(float[] target, float[] input, float weight)
	{
		var length = target.Length;
		// Exponential moving average: with weight 0.5, a previous value of 0.8 and a new value of
		// 0.2 give 0.5.
		var keepFactor = 1f - weight;
		for (int i = 0; i < length; i++)
		{
			target[i] *= keepFactor;
			target[i] += input[i] * weight;
		}
	}

	static void Normalize(float[] values, float minMax)
	{
		// The divisor is never below minMax, so an all-zero input stays finite, and a peak under
		// minMax is divided by minMax rather than by itself: a peak of 0.4 with minMax 1 stays
		// 0.4.
		var maxThresh = values.Max();
		if (maxThresh < minMax) {
			maxThresh = minMax;
		}

		VectorAPI.MultiplyVectorByScalar(values.Range(0, values.Length), 1f / maxThresh);
	}

	static void CircularCorrelate(IList<float> x1Head, IList<float> x0Rotated, IList<float> correlations)
	{
		int x1Length = x1Head.Count;
		int x0Length = x0Rotated.Count;

		if (x1Length != correlations.Count) {
			throw new ArgumentException ("x1Length must match correlations length");
		}

		// correlations[i] is the sum over j of x1Head[(i + j) mod n] * x0Rotated[j]. With the
		// major template (weights at 0, 4 and 7), entry 2 scores bins 2, 6 and 9, which is the
		// chord rooted at pitch class 2.
		for (int i = 0; i < x1Length; i++)
		{
			float sum = 0f;
			int x1Index = i;
			for (int j = 0; j < x0Length; j++) {
				sum += x1Head [x1Index] * x0Rotated [j];
				x1Index++;
				if (x1Index == x1Length) {
					x1Index = 0;
				}
			}
			correlations [i] = sum;
		}
	}

	static int? GetConfidentIndex(float[] values, float threshold)
	{
		var index = VectorAPI.FindMaxValueIndex(values.Range(0, values.Length));
		if (values[index] >= threshold)
		{
			return index;
		}
		// Index could not confidently map to a chord type
		return null;
	}
}
