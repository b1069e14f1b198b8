using System;
using System.Linq;
using UnityEngine;

public static class Matrix
{
	/// <summary>
	/// Returns cosine similarity mapped from [-1,1] to [0,1]. Identical rows give about 1,
	/// orthogonal rows 0.5, and opposite rows 0. The result is symmetric, so only the upper
	/// triangle is computed and then mirrored.
	/// </summary>
	public static float[,] CalculateSelfSimilarityMatrix(float[][] featureData)
	{
		if (featureData == null)
		{
			Debug.LogError("CalculateSelfSimilarityMatrix: featureData == null");
			return null;
		}
		int num = featureData.Length;
		// The epsilon keeps all-zero rows from dividing by zero. Such rows score 0.5 against
		// everything.
		float num2 = 10f * Mathf.Epsilon;
		float[] array = new float[num];
		for (int i = 0; i < num; i++)
		{
			int num3 = featureData[i].Length;
			for (int j = 0; j < num3; j++)
			{
				float num4 = featureData[i][j];
				array[i] += num4 * num4;
			}
			array[i] = (float)Math.Sqrt((double)array[i]);
		}
		float[,] array2 = new float[num, num];
		for (int k = 0; k < num; k++)
		{
			for (int l = k; l < num; l++)
			{
				float num5 = 0f;
				// Rows of unequal length are compared over the shorter length, but each norm still
				// uses its full row.
				int num6 = Math.Min(featureData[k].Length, featureData[l].Length);
				for (int m = 0; m < num6; m++)
				{
					num5 += featureData[k][m] * featureData[l][m];
				}
				float num7 = 0.5f + 0.5f * num5 / (array[k] * array[l] + num2);
				array2[k, l] = num7;
				array2[l, k] = num7;
			}
		}
		return array2;
	}

	public static void WipeReservedRowsAndColumns(bool[,] doneMask, float[,] SSM, int[] diagStartIndices, int mainDiagIdx, float downSampledValue, int growReservations, int vetoAdjacentReservations, bool optimizeExceptions, int downSampling)
	{
		if (SSM == null || SSM.GetLength(0) != SSM.GetLength(1) || doneMask == null || doneMask.GetLength(0) != doneMask.GetLength(1))
		{
			Debug.LogError("DeleteReservedRowsAndColumns: some input matrices are null or not square");
			return;
		}
		// Widens each reserved range by downSampling-1 cells so that every cell merged into one
		// downsampled cell is covered.
		int num0 = downSampling - 1;
		int ySize = SSM.GetLength(0);
		int num = diagStartIndices[mainDiagIdx];
		for (int i = 0; i <= mainDiagIdx; i++)
		{
			int num2 = diagStartIndices[i];
			int num3 = num2 - growReservations;
			int num4 = num2 + num0 + vetoAdjacentReservations;
			int num5 = num3 - num0;
			num3 = ((num3 >= 0) ? num3 : 0);
			num5 = ((num5 >= 0) ? num5 : 0);
			num4 = ((num4 < ySize) ? num4 : (ySize - 1));
			int num6 = num4;
			if (vetoAdjacentReservations > 0 || growReservations > 0)
			{
				if (optimizeExceptions)
				{
					num3 = num4;
					num5 = num6;
				}
				else
				{
					num4 = num3;
					num6 = num5;
				}
			}
			for (int j = 0; j < ySize; j++)
			{
				for (int k = num3; k <= num4; k++)
				{
					doneMask[k, j] = true;
					// Only the start that equals the main diagonal's start is wiped in both its
					// rows and its columns. Other starts wipe rows only.
					if (num2 == num)
					{
						doneMask[j, k] = true;
					}
				}
				for (int l = num5; l <= num6; l++)
				{
					SSM[l, j] = downSampledValue;
					if (num2 == num)
					{
						SSM[j, l] = downSampledValue;
					}
				}
			}
		}
	}

	/// <summary>
	/// Output [a,b] is the sum of SSM[a+i,b+i] for i below segmentLength, while staying inside the
	/// matrix. With segmentLength 3, [0,0] is SSM[0,0]+SSM[1,1]+SSM[2,2]. Cells near the bottom or
	/// right edge sum fewer terms.
	/// </summary>
	public static float[,] CumulateDiagonals(float[,] SSM, int segmentLength)
	{
		if (SSM == null)
		{
			Debug.LogError("CumulateDiagonals: SSM == null");
			return null;
		}
		int num = SSM.GetLength(0);
		float[,] array = new float[num, num];
		for (int i = 0; i < segmentLength; i++)
		{
			int num2 = 0;
			for (int j = i; j < num; j++)
			{
				int num3 = 0;
				for (int k = i; k < num; k++)
				{
					array[num2, num3] += SSM[j, k];
					num3++;
				}
				num2++;
			}
		}
		return array;
	}

	public static void SetValuesForLastColumnsAndRowsOfSquareMatrix(float[,] SSM, int columnsCount, float value)
	{
		if (SSM == null || SSM.GetLength(0) != SSM.GetLength(1))
		{
			Debug.LogError("SetValuesForLastColumnsAndRowsOfSquareMatrix: SSM==null or not square");
			return;
		}
		int num = SSM.GetLength(0);
		for (int i = 0; i < num; i++)
		{
			for (int j = num - columnsCount; j < num; j++)
			{
				SSM[i, j] = value;
				SSM[j, i] = value;
			}
		}
	}

	/// <summary>
	/// Replaces columnMeans with a new array and returns the mean of all cells.
	/// </summary>
	public static float CalculateMatrixColumnMeans(float[,] cumSSM, ref float[] columnMeans)
	{
		if (cumSSM == null)
		{
			Debug.LogError("CalculateMatrixColumnMeans: cumSSM == null");
			return 0f;
		}
		int num = cumSSM.GetLength(0);
		float num2 = 0f;
		columnMeans = new float[num];
		for (int i = 0; i < num; i++)
		{
			for (int j = 0; j < num; j++)
			{
				float num3 = cumSSM[j, i];
				num2 += num3;
				columnMeans[i] += num3;
			}
			columnMeans[i] /= (float)num;
		}
		num2 /= (float)(num * num);
		return num2;
	}

	/// <summary>
	/// Spacing is measured from the last accepted index, not from the last hit. With hits at 0, 3
	/// and 5 and minimalDistance 4, the accepted indices are 0 and 5. startIndices must be large
	/// enough to hold every accepted index.
	/// </summary>
	public static int FindFarApartElementsAboveThresholdInMatrixColumn(float[,] SSM, int column, float threshold, int minimalDistance, int[] startIndices)
	{
		if (SSM == null || SSM.GetLength(0) != SSM.GetLength(1))
		{
			Debug.LogError("FindElementsAboveThresholdInMatrixColumn: SSM==null or not square");
			return 0;
		}
		int num = SSM.GetLength(0);
		int num2 = 0;
		for (int i = 0; i < num; i++)
		{
			if (!(SSM[i, column] > threshold))
			{
				continue;
			}
			if (num2 == 0 || i - startIndices[num2 - 1] >= minimalDistance)
			{
				startIndices[num2] = i;
				num2++;
			}
		}
		return num2;
	}

	public static void SetValuesAroundMainDiagonal(float[,] SSM, int distanceFromDiagonalToSetValues, float value)
	{
		if (SSM == null)
		{
			return;
		}
		int num = SSM.GetLength(0);
		// Sets a band on both sides of the diagonal, including the diagonal. A distance of 0 sets
		// only the diagonal.
		for (int i = 0; i <= distanceFromDiagonalToSetValues; i++)
		{
			for (int j = 0; j < num - i; j++)
			{
				int num2 = j + i;
				SSM[j, num2] = value;
				SSM[num2, j] = value;
			}
		}
	}

	/// <summary>
	/// If no cell exceeds matrix[0,0], i_max and j_max keep their incoming values.
	/// </summary>
	public static float FindMaxInLowerTriangle(float[,] matrix, ref int i_max, ref int j_max)
	{
		if (matrix == null || matrix.GetLength(0) != matrix.GetLength(1))
		{
			Debug.LogError("FindMaxInLowerTriangle: matrix == null or not square");
			i_max = (j_max = -1);
			return -1f;
		}
		int num = matrix.GetLength(0);
		float num2 = matrix[0, 0];
		for (int i = 0; i < num; i++)
		{
			for (int j = 0; j <= i; j++)
			{
				if (num2 < matrix[i, j])
				{
					num2 = matrix[i, j];
					i_max = i;
					j_max = j;
				}
			}
		}
		return num2;
	}

	public static float[,] ExtractSubMatrix(this float[,] matrix, int startColumn, int endColumn)
	{
		if (matrix == null)
		{
			return null;
		}
		// Both column bounds are inclusive, so columns 2 to 4 yield three columns.
		if (endColumn < startColumn || startColumn < 0 || endColumn < 0 || startColumn >= matrix.GetLength(1) || endColumn >= matrix.GetLength(1))
		{
			Debug.Log("Column indices illegal: " + startColumn + ", " + endColumn);
			return null;
		}
		float[,] array = new float[matrix.GetLength(0), endColumn - startColumn + 1];
		for (int i = 0; i < array.GetLength(1); i++)
		{
			int num = i + startColumn;
			for (int j = 0; j < array.GetLength(0); j++)
			{
				array[j, i] = matrix[j, num];
			}
		}
		return array;
	}

	public static float GetValueAtPath(this float[,] matrix, int goRight, int up, int downLeft)
	{
		// A negative downLeft moves the row index down, and a positive one moves the column index.
		// (5,2,-1) reads [6,2], and (5,2,3) reads [5,5].
		int num = Math.Min(0, downLeft);
		int num2 = Math.Max(0, downLeft);
		int num3 = goRight - num;
		int num4 = up + num2;
		return matrix[num3, num4];
	}

	public static void GetValuesAroundDiagPoint(this float[,] matrix, int i, int j, float[] cliqueBreakDescriptor, int focusIndex)
	{
		// Requires focusIndex >= 1 and i+1 and j+1 to be in range. Values are clamped at 0 and
		// scaled so the largest is about 1. The epsilon covers an all-zero descriptor.
		cliqueBreakDescriptor[focusIndex - 1] = matrix[i + 1, j];
		cliqueBreakDescriptor[focusIndex] = matrix[i, j];
		cliqueBreakDescriptor[focusIndex + 1] = matrix[i, j + 1];
		for (int k = 0; k < cliqueBreakDescriptor.Length; k++)
		{
			if (cliqueBreakDescriptor[k] < 0f)
			{
				cliqueBreakDescriptor[k] = 0f;
			}
		}
		float num = 1f / (cliqueBreakDescriptor.Max() + MathConstants.sqrtEpsilon);
		for (int l = 0; l < cliqueBreakDescriptor.Length; l++)
		{
			cliqueBreakDescriptor[l] *= num;
		}
	}

	/// <summary>
	/// Each cell holds the correlation of a segmentLength-row window of data at i with a window of
	/// data2 at l. Columns skipped by the step size stay 0. Every row is assumed to be
	/// data[0].Length long.
	/// </summary>
	public static float[,] CalculateCrossSimilarityMatrix(float[][] data, float[][] data2, int segmentLength, int dataToData2stepSize = 1)
	{
		if (data == null || data[0] == null || data2 == null || data2[0] == null || data[0].Length != data2[0].Length)
		{
			Debug.Log("Null or illegal data.");
			return null;
		}
		int num = data.Length;
		int num2 = data2.Length;
		int num3 = data[0].Length;
		int num4 = segmentLength * num3;
		float[] array = new float[num];
		float[] array2 = new float[num2];
		float[] array3 = new float[num];
		float[] array4 = new float[num2];
		CalculateMeans(data, segmentLength, ref array, ref array3);
		CalculateMeans(data2, segmentLength, ref array2, ref array4);
		float[,] array5 = new float[num, num2];
		float[] array6 = new float[num4];
		float[] mean = new float[num3];
		for (int i = 0; i < num; i++)
		{
			int num5 = i + segmentLength;
			if (num5 > num)
			{
				num5 = num;
			}
			int num6 = 0;
			float num7 = array[i];
			for (int j = i; j < num5; j++)
			{
				for (int k = 0; k < num3; k++)
				{
					array6[num6] = data[j][k] - num7;
					num6++;
				}
			}
			// Windows running past the end are padded as zero rows minus the mean. On the data2
			// side, mean is all zeros and stands in for the same padding.
			for (; num6 < num4; num6++)
			{
				array6[num6] = (0f - num7);
			}
			for (int l = 0; l < num2; l += dataToData2stepSize)
			{
				num5 = l + segmentLength;
				num6 = 0;
				float num8 = array2[l];
				float num9 = 0f;
				for (int m = l; m < num5; m++)
				{
					float[] array7;
					if (m < num2)
					{
						array7 = data2[m];
					}
					else
					{
						array7 = mean;
					}
					for (int n = 0; n < num3; n++)
					{
						num9 += array6[num6] * (array7[n] - num8);
						num6++;
					}
				}
				num9 *= array3[i] * array4[l];
				array5[i, l] = num9;
			}
		}
		return array5;
	}

	private static void CalculateMeans(float[][] data, int segmentLength, ref float[] colSum, ref float[] colQuadraticSum)
	{
		int num = data.Length;
		int num2 = data[0].Length;
		if (colSum == null || colSum.Length != data.Length)
		{
			colSum = new float[num];
		}
		if (colQuadraticSum == null || colQuadraticSum.Length != data.Length)
		{
			colQuadraticSum = new float[num];
		}
		for (int i = 0; i < num; i++)
		{
			float num3 = 0f;
			float num4 = 0f;
			for (int j = 0; j < num2; j++)
			{
				float num5 = data[i][j];
				num3 += num5;
				num4 += num5 * num5;
			}
			colSum[i] = num3;
			colQuadraticSum[i] = num4;
		}
		// Suffix sums, followed by subtracting the sum segmentLength rows ahead, give window sums.
		// The last segmentLength windows run only to the end, yet they are still divided by the
		// full window size.
		for (int k = num - 2; k >= 0; k--)
		{
			colSum[k] += colSum[k + 1];
			colQuadraticSum[k] += colQuadraticSum[k + 1];
		}
		for (int l = 0; l < num - segmentLength; l++)
		{
			colSum[l] -= colSum[l + segmentLength];
			colQuadraticSum[l] -= colQuadraticSum[l + segmentLength];
		}
		float num6 = 1f / (float)(segmentLength * num2);
		for (int m = 0; m < num; m++)
		{
			// This is the sum of squares minus sum²/N. It is clamped at 0 against rounding and
			// then stored as an inverse standard deviation.
			colQuadraticSum[m] -= num6 * colSum[m] * colSum[m];
			if (colQuadraticSum[m] < 0f)
			{
				colQuadraticSum[m] = 0f;
			}
			colQuadraticSum[m] = 1f / (Mathf.Sqrt(colQuadraticSum[m]) + MathConstants.sqrtEpsilon);
			colSum[m] *= num6;
		}
	}
}
