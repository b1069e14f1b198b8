/*
 * Static helpers build and edit square similarity matrices from per-frame feature rows for
 * repetition search. CalculateSelfSimilarityMatrix and CalculateCrossSimilarityMatrix produce the
 * matrices. CumulateDiagonals sums them along diagonals, and CalculateMatrixColumnMeans,
 * FindMaxInLowerTriangle and FindFarApartElementsAboveThresholdInMatrixColumn read the results.
 * The masking methods overwrite bands, edge rows or reserved rows in place, so later searches skip
 * them. CalculateCrossSimilarityMatrix relies on CalculateMeans for windowed means and inverse
 * deviations.
 */
using System;
using System.Linq;
using UnityEngine;

public static class Matrix
{
	/// <summary>
	/// Returns the cosine similarity of every row pair, mapped from [-1,1] to [0,1], so 0.5 means
	/// orthogonal. The matrix is symmetric and only the upper half is computed.
	/// </summary>
	public static float[,] CalculateSelfSimilarityMatrix(float[][] featureData)
	{
		if (featureData == null)
		{
			Debug.LogError("CalculateSelfSimilarityMatrix: featureData == null");
			return null;
		}
		int rowCount = featureData.Length;
		// Keeps the division finite when a row is all zeros, which then scores 0.5 against
		// everything.
		float epsilon = 10f * Mathf.Epsilon;
		float[] norms = new float[rowCount];
		for (int i = 0; i < rowCount; i++)
		{
			int rowLength = featureData[i].Length;
			for (int j = 0; j < rowLength; j++)
			{
				float value = featureData[i][j];
				norms[i] += value * value;
			}
			norms[i] = (float)Math.Sqrt((double)norms[i]);
		}
		float[,] similarityMatrix = new float[rowCount, rowCount];
		for (int k = 0; k < rowCount; k++)
		{
			for (int l = k; l < rowCount; l++)
			{
				float dotProduct = 0f;
				// Rows of unequal length are compared over their common prefix only, while the
				// norms use the full rows.
				int sharedLength = Math.Min(featureData[k].Length, featureData[l].Length);
				for (int m = 0; m < sharedLength; m++)
				{
					dotProduct += featureData[k][m] * featureData[l][m];
				}
				float similarity = 0.5f + 0.5f * dotProduct / (norms[k] * norms[l] + epsilon);
				similarityMatrix[k, l] = similarity;
				similarityMatrix[l, k] = similarity;
			}
		}
		return similarityMatrix;
	}

	/// <summary>
	/// For each diagonal start up to mainDiagIdx, marks rows in doneMask and overwrites rows of SSM
	/// with downSampledValue, across all columns. Columns are also covered when the start equals
	/// the main diagonal's start. Example: start 10, grow 2, downSampling 4 and veto 0 give mask
	/// rows 8..13 and wipe rows 5..13.
	/// </summary>
	public static void WipeReservedRowsAndColumns(bool[,] doneMask, float[,] SSM, int[] diagStartIndices, int mainDiagIdx, float downSampledValue, int growReservations, int vetoAdjacentReservations, bool optimizeExceptions, int downSampling)
	{
		if (SSM == null || SSM.GetLength(0) != SSM.GetLength(1) || doneMask == null || doneMask.GetLength(0) != doneMask.GetLength(1))
		{
			Debug.LogError("DeleteReservedRowsAndColumns: some input matrices are null or not square");
			return;
		}
		int downSamplingSpan = downSampling - 1;
		int ySize = SSM.GetLength(0);
		int mainDiagStart = diagStartIndices[mainDiagIdx];
		for (int i = 0; i <= mainDiagIdx; i++)
		{
			int diagStart = diagStartIndices[i];
			int maskFrom = diagStart - growReservations;
			int maskTo = diagStart + downSamplingSpan + vetoAdjacentReservations;
			int wipeFrom = maskFrom - downSamplingSpan;
			maskFrom = ((maskFrom >= 0) ? maskFrom : 0);
			wipeFrom = ((wipeFrom >= 0) ? wipeFrom : 0);
			maskTo = ((maskTo < ySize) ? maskTo : (ySize - 1));
			int wipeTo = maskTo;
			// Any growth or veto collapses each range to a single index: the upper end if
			// optimizeExceptions is set, otherwise the lower end.
			if (vetoAdjacentReservations > 0 || growReservations > 0)
			{
				if (optimizeExceptions)
				{
					maskFrom = maskTo;
					wipeFrom = wipeTo;
				}
				else
				{
					maskTo = maskFrom;
					wipeTo = wipeFrom;
				}
			}
			for (int j = 0; j < ySize; j++)
			{
				for (int k = maskFrom; k <= maskTo; k++)
				{
					doneMask[k, j] = true;
					if (diagStart == mainDiagStart)
					{
						doneMask[j, k] = true;
					}
				}
				for (int l = wipeFrom; l <= wipeTo; l++)
				{
					SSM[l, j] = downSampledValue;
					if (diagStart == mainDiagStart)
					{
						SSM[j, l] = downSampledValue;
					}
				}
			}
		}
	}

	/// <summary>
	/// Each output cell is the sum of segmentLength SSM cells running down the diagonal from it,
	/// truncated at the matrix edge. Example: with segmentLength 3, cumulated[0,5] = SSM[0,5] +
	/// SSM[1,6] + SSM[2,7].
	/// </summary>
	public static float[,] CumulateDiagonals(float[,] SSM, int segmentLength)
	{
		if (SSM == null)
		{
			Debug.LogError("CumulateDiagonals: SSM == null");
			return null;
		}
		int size = SSM.GetLength(0);
		float[,] cumulated = new float[size, size];
		for (int i = 0; i < segmentLength; i++)
		{
			int row = 0;
			for (int j = i; j < size; j++)
			{
				int column = 0;
				for (int k = i; k < size; k++)
				{
					cumulated[row, column] += SSM[j, k];
					column++;
				}
				row++;
			}
		}
		return cumulated;
	}

	/// <summary>
	/// Overwrites the last columnsCount rows and columns, for example so that windows running past
	/// the end are not picked.
	/// </summary>
	public static void SetValuesForLastColumnsAndRowsOfSquareMatrix(float[,] SSM, int columnsCount, float value)
	{
		if (SSM == null || SSM.GetLength(0) != SSM.GetLength(1))
		{
			Debug.LogError("SetValuesForLastColumnsAndRowsOfSquareMatrix: SSM==null or not square");
			return;
		}
		int size = SSM.GetLength(0);
		for (int i = 0; i < size; i++)
		{
			for (int j = size - columnsCount; j < size; j++)
			{
				SSM[i, j] = value;
				SSM[j, i] = value;
			}
		}
	}

	/// <summary>
	/// Replaces columnMeans with a new array of per-column means and returns the mean of all cells.
	/// Row count is used for both dimensions, so the input is treated as square.
	/// </summary>
	public static float CalculateMatrixColumnMeans(float[,] cumSSM, ref float[] columnMeans)
	{
		if (cumSSM == null)
		{
			Debug.LogError("CalculateMatrixColumnMeans: cumSSM == null");
			return 0f;
		}
		int size = cumSSM.GetLength(0);
		float mean = 0f;
		columnMeans = new float[size];
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j < size; j++)
			{
				float value = cumSSM[j, i];
				mean += value;
				columnMeans[i] += value;
			}
			columnMeans[i] /= (float)size;
		}
		mean /= (float)(size * size);
		return mean;
	}

	/// <summary>
	/// Scans the column top to bottom and records a row above threshold only if it lies at least
	/// minimalDistance after the last recorded row. Example: with distance 3, hits at 2, 3, 5 and 6
	/// keep 2 and 5. startIndices must hold every accepted index, and the count is returned.
	/// </summary>
	public static int FindFarApartElementsAboveThresholdInMatrixColumn(float[,] SSM, int column, float threshold, int minimalDistance, int[] startIndices)
	{
		if (SSM == null || SSM.GetLength(0) != SSM.GetLength(1))
		{
			Debug.LogError("FindElementsAboveThresholdInMatrixColumn: SSM==null or not square");
			return 0;
		}
		int size = SSM.GetLength(0);
		int foundCount = 0;
		for (int i = 0; i < size; i++)
		{
			if (!(SSM[i, column] > threshold))
			{
				continue;
			}
			if (foundCount == 0 || i - startIndices[foundCount - 1] >= minimalDistance)
			{
				startIndices[foundCount] = i;
				foundCount++;
			}
		}
		return foundCount;
	}

	/// <summary>
	/// Fills the band where the row and column differ by at most the given distance. A distance of
	/// 0 touches only the main diagonal.
	/// </summary>
	public static void SetValuesAroundMainDiagonal(float[,] SSM, int distanceFromDiagonalToSetValues, float value)
	{
		if (SSM == null)
		{
			return;
		}
		int size = SSM.GetLength(0);
		for (int i = 0; i <= distanceFromDiagonalToSetValues; i++)
		{
			for (int j = 0; j < size - i; j++)
			{
				int column = j + i;
				SSM[j, column] = value;
				SSM[column, j] = value;
			}
		}
	}

	/// <summary>
	/// Searches cells on and below the diagonal, starting from matrix[0,0]. The indices change only
	/// on a strictly larger value, so if nothing exceeds [0,0] the caller's values stay.
	/// </summary>
	public static float FindMaxInLowerTriangle(float[,] matrix, ref int i_max, ref int j_max)
	{
		if (matrix == null || matrix.GetLength(0) != matrix.GetLength(1))
		{
			Debug.LogError("FindMaxInLowerTriangle: matrix == null or not square");
			i_max = (j_max = -1);
			return -1f;
		}
		int size = matrix.GetLength(0);
		float maxValue = matrix[0, 0];
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j <= i; j++)
			{
				if (maxValue < matrix[i, j])
				{
					maxValue = matrix[i, j];
					i_max = i;
					j_max = j;
				}
			}
		}
		return maxValue;
	}

	/// <summary>
	/// Copies the inclusive column range for all rows. For example, columns 2..4 give three
	/// columns.
	/// </summary>
	public static float[,] ExtractSubMatrix(this float[,] matrix, int startColumn, int endColumn)
	{
		if (matrix == null)
		{
			return null;
		}
		if (endColumn < startColumn || startColumn < 0 || endColumn < 0 || startColumn >= matrix.GetLength(1) || endColumn >= matrix.GetLength(1))
		{
			Debug.Log("Column indices illegal: " + startColumn + ", " + endColumn);
			return null;
		}
		float[,] subMatrix = new float[matrix.GetLength(0), endColumn - startColumn + 1];
		for (int i = 0; i < subMatrix.GetLength(1); i++)
		{
			int sourceColumn = i + startColumn;
			for (int j = 0; j < subMatrix.GetLength(0); j++)
			{
				subMatrix[j, i] = matrix[j, sourceColumn];
			}
		}
		return subMatrix;
	}

	/// <summary>
	/// A negative downLeft moves the row down, and a positive one moves the column right. Example:
	/// goRight 5, up 3, downLeft -2 read [7,3], while downLeft 2 reads [5,5].
	/// </summary>
	public static float GetValueAtPath(this float[,] matrix, int goRight, int up, int downLeft)
	{
		int rowShift = Math.Min(0, downLeft);
		int columnShift = Math.Max(0, downLeft);
		int row = goRight - rowShift;
		int column = up + columnShift;
		return matrix[row, column];
	}

	/// <summary>
	/// Writes the cell below, the cell itself and the cell to the right into three slots centred on
	/// focusIndex. The whole descriptor, including slots filled earlier, is then clamped at zero
	/// and scaled so its maximum is close to 1.
	/// </summary>
	public static void GetValuesAroundDiagPoint(this float[,] matrix, int i, int j, float[] cliqueBreakDescriptor, int focusIndex)
	{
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
		// sqrtEpsilon keeps the scale finite when every entry is zero.
		float scale = 1f / (cliqueBreakDescriptor.Max() + MathConstants.sqrtEpsilon);
		for (int l = 0; l < cliqueBreakDescriptor.Length; l++)
		{
			cliqueBreakDescriptor[l] *= scale;
		}
	}

	/// <summary>
	/// Each cell is the Pearson correlation between segmentLength consecutive rows of data starting
	/// at i and of data2 starting at l, each flattened. Windows past the end are padded with zero
	/// rows. Only every dataToData2stepSize-th column is filled, and the rest stay 0. Feature
	/// counts are checked on the first rows only.
	/// </summary>
	public static float[,] CalculateCrossSimilarityMatrix(float[][] data, float[][] data2, int segmentLength, int dataToData2stepSize = 1)
	{
		if (data == null || data[0] == null || data2 == null || data2[0] == null || data[0].Length != data2[0].Length)
		{
			Debug.Log("Null or illegal data.");
			return null;
		}
		int dataCount = data.Length;
		int data2Count = data2.Length;
		int featureCount = data[0].Length;
		int windowSize = segmentLength * featureCount;
		float[] dataMeans = new float[dataCount];
		float[] data2Means = new float[data2Count];
		float[] dataInverseDeviations = new float[dataCount];
		float[] data2InverseDeviations = new float[data2Count];
		CalculateMeans(data, segmentLength, ref dataMeans, ref dataInverseDeviations);
		CalculateMeans(data2, segmentLength, ref data2Means, ref data2InverseDeviations);
		float[,] similarityMatrix = new float[dataCount, data2Count];
		float[] window = new float[windowSize];
		float[] mean = new float[featureCount];
		for (int i = 0; i < dataCount; i++)
		{
			int windowEnd = i + segmentLength;
			if (windowEnd > dataCount)
			{
				windowEnd = dataCount;
			}
			int windowIndex = 0;
			float dataMean = dataMeans[i];
			for (int j = i; j < windowEnd; j++)
			{
				for (int k = 0; k < featureCount; k++)
				{
					window[windowIndex] = data[j][k] - dataMean;
					windowIndex++;
				}
			}
			// Padding holds zero rows minus the mean, matching the truncated sums that
			// CalculateMeans uses near the end.
			for (; windowIndex < windowSize; windowIndex++)
			{
				window[windowIndex] = (0f - dataMean);
			}
			for (int l = 0; l < data2Count; l += dataToData2stepSize)
			{
				windowEnd = l + segmentLength;
				windowIndex = 0;
				float data2Mean = data2Means[l];
				float correlation = 0f;
				for (int m = l; m < windowEnd; m++)
				{
					float[] data2Row;
					if (m < data2Count)
					{
						data2Row = data2[m];
					}
					else
					{
						// mean is never written, so it serves as a zero row for positions past
						// data2's end.
						data2Row = mean;
					}
					for (int n = 0; n < featureCount; n++)
					{
						correlation += window[windowIndex] * (data2Row[n] - data2Mean);
						windowIndex++;
					}
				}
				correlation *= dataInverseDeviations[i] * data2InverseDeviations[l];
				similarityMatrix[i, l] = correlation;
			}
		}
		return similarityMatrix;
	}

	/// <summary>
	/// Turns colSum into each window's mean and colQuadraticSum into 1/(sqrt of the window's summed
	/// squared deviations + eps). Multiplying two of these by a centered dot product therefore
	/// gives a correlation.
	/// </summary>
	private static void CalculateMeans(float[][] data, int segmentLength, ref float[] colSum, ref float[] colQuadraticSum)
	{
		int rowCount = data.Length;
		int featureCount = data[0].Length;
		if (colSum == null || colSum.Length != data.Length)
		{
			colSum = new float[rowCount];
		}
		if (colQuadraticSum == null || colQuadraticSum.Length != data.Length)
		{
			colQuadraticSum = new float[rowCount];
		}
		for (int i = 0; i < rowCount; i++)
		{
			float sum = 0f;
			float squareSum = 0f;
			for (int j = 0; j < featureCount; j++)
			{
				float value = data[i][j];
				sum += value;
				squareSum += value * value;
			}
			colSum[i] = sum;
			colQuadraticSum[i] = squareSum;
		}
		// Suffix sums, then subtracting the sum segmentLength rows later leaves window sums.
		// Example: row sums [1,2,3] with window 2 become [6,5,3], then [3,5,3], where the last
		// window is truncated.
		for (int k = rowCount - 2; k >= 0; k--)
		{
			colSum[k] += colSum[k + 1];
			colQuadraticSum[k] += colQuadraticSum[k + 1];
		}
		for (int l = 0; l < rowCount - segmentLength; l++)
		{
			colSum[l] -= colSum[l + segmentLength];
			colQuadraticSum[l] -= colQuadraticSum[l + segmentLength];
		}
		float inverseWindowSize = 1f / (float)(segmentLength * featureCount);
		for (int m = 0; m < rowCount; m++)
		{
			colQuadraticSum[m] -= inverseWindowSize * colSum[m] * colSum[m];
			// Rounding can push the deviation slightly negative, and Sqrt of a negative value is
			// NaN.
			if (colQuadraticSum[m] < 0f)
			{
				colQuadraticSum[m] = 0f;
			}
			colQuadraticSum[m] = 1f / (Mathf.Sqrt(colQuadraticSum[m]) + MathConstants.sqrtEpsilon);
			colSum[m] *= inverseWindowSize;
		}
	}
}
