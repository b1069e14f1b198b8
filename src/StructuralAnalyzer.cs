/*
 * Finds repeated sections of a score from note-based chroma. For every track, each played measure
 * is cut into a few equal time windows, and each note adds its amplitude to its pitch class in
 * each window in proportion to how much of the window it covers; tracks are then summed per
 * measure. FromChroma builds a measure-by-measure matrix with the Matrix helpers, sets a threshold
 * from its maximum and mean, and repeatedly takes the column whose rows above the threshold score
 * best. It widens that match step by step while the mean matrix values at the shifted cells stay
 * high enough. Each match becomes a StructuralPart listing its repetition starts and their mean
 * matrix values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChromaSources;
using MusicScore;

public static class ScoreStructureAnalyzer
{
	/// <summary>
	/// Returns null when no chroma comes back or the score has fewer than 8 played measures.
	/// </summary>
	public static List<StructuralPart> FindRepeatingParts( IScore score )
	{
		return StructuralPart.FromChroma( CalculateChromaFeaturesForSong( score ) );
	}

	public static float[][] CalculateChromaFeaturesForTrack( IScore score, ITrack track, int subdivisionOfQuarterNote = -1 )
	{
		// measureIndices lists indices into measures, possibly naming one measure several times;
		// one row is produced per entry, in that order.
		var measureIndices = score.RolledOutMeasureIndices();
		var measures = score.Measures().ToList();

		var result = new float[measureIndices.Length][];
		var measureIndex = 0;
		foreach ( var measureWithRepeats in measureIndices )
		{
			var measure = measures[measureWithRepeats];
			// 192 ticks per quarter note, e.g. 4 quarters is 768 ticks; the same 192 scales note
			// onsets and durations.
			var measureDurationInTicks = (int)( 192.0 * measure.MeasureDurationInQuarterNotes() );

			int numWindows;
			// With a positive subdivision the window count follows the measure length, e.g. 2 per
			// quarter in 3 quarters gives 6; otherwise a numerator divisible by 3 gives 3 windows
			// and any other 4, so rows may differ in length.
			if ( subdivisionOfQuarterNote > 0 )
				numWindows = (int)Math.Round( (double)subdivisionOfQuarterNote * measure.MeasureDurationInQuarterNotes() );
			else if ( measure.Numerator % 3 == 0 )
				numWindows = 3;
			else
				numWindows = 4;

			var notes = track.NotesForMeasure( measureWithRepeats );
			result[measureIndex] = CalculateChromaFeaturesForMeasure( track, notes, numWindows, measureDurationInTicks, 192.0f );
			++measureIndex;
		}

		return result;
	}

	public static float[][] CalculateChromaFeaturesForSong( IScore score, int subdivisionOfQuarterNote = -1 )
	{
		// The first track's rows become the song array and later tracks are added into it in
		// place, only over the rows and windows both have; with no tracks the result is null.
		float[][] song = null;
		foreach ( var track in score.Tracks() )
		{
			var trackChroma = CalculateChromaFeaturesForTrack( score, track, subdivisionOfQuarterNote );
			if ( song == null )
			{
				song = trackChroma;
			}
			else
			{
				if ( trackChroma != null )
				{
					var numMeasures = Math.Min( trackChroma.Length, song.Length );
					for ( int i = 0; i < numMeasures; ++i )
					{
						int numWindows = Math.Min( trackChroma[i].Length, song[i].Length );
						for ( int j = 0; j < numWindows; ++j )
						{
							song[i][j] += trackChroma[i][j];
						}
					}
				}
			}
		}
		return song;
	}

	/// <summary>
	/// memX is the measure length in ticks and memY the scale applied to note onsets and durations.
	/// Window w fills entries 12w to 12w+11. A track without chroma gets an all-zero row of the
	/// same size.
	/// </summary>
	static float[] CalculateChromaFeaturesForMeasure( ITrack track, IEnumerable<INote> measureNotes, int numWindows, int memX, float memY )
	{
		var result = new float[12 * numWindows];
		if ( !track.HasChroma() )
			return result;

		var goodness = new float[numWindows];

		// Integer division, e.g. 768 ticks in 3 windows gives 256 each; a remainder lies past the
		// last window.
		var windowLengthInTicks = memX / numWindows;
		foreach ( var note in measureNotes )
		{
			var noteStartInTicks = (int)( note.Onset * memY );
			var noteDurationInTicks = (int)( note.Duration * memY );
			var noteEndInTicks = noteStartInTicks + noteDurationInTicks;

			for ( int window = 0; window < numWindows; ++window )
			{
				var windowStartInTicks = window * windowLengthInTicks;
				var windowEndInTicks = windowStartInTicks + windowLengthInTicks;
				// E.g. window 256-512 and a note from 384 to 640: it starts 128 ticks in, so
				// goodness is 1 - 128/256 = 0.5. A note ending exactly at the window start passes
				// this test but ends up at 0.
				if ( noteEndInTicks < windowStartInTicks || noteStartInTicks > windowEndInTicks )
				{
					goodness[window] = 0.0f;
				}
				else
				{
					goodness[window] = 1.0f;
					if ( noteEndInTicks < windowEndInTicks )
						goodness[window] -= (float)( windowEndInTicks - noteEndInTicks ) / (float)windowLengthInTicks;
					if ( noteStartInTicks > windowStartInTicks )
						goodness[window] -= (float)( noteStartInTicks - windowStartInTicks ) / (float)windowLengthInTicks;
				}
				if ( goodness[window] < 0 )
				{
					goodness[window] = 0;
				}
			}

			float chromaWeight = note.Amplitude;
			int chromaBin = (int)( note.PitchClass );
			for ( int window = 0; window < numWindows; window++ )
			{
				result[chromaBin + window * 12] += goodness[window] * chromaWeight;
			}
		}
		return result;
	}
}

/// <summary>
/// A repeated section: the measure where its prototype starts, its length, and each repetition's
/// start measure with a goodness value.
/// </summary>
public class StructuralPart
{
	public int PrototypeStartMeasure { get; private set; }
	int LengthInMeasures { get; set; }
	public int[] RepetitionStartMeasures { get; private set; }
	public float[] RepetitionGoodnesses { get; private set; }

	/// <summary>
	/// Only the first numRepetitions starts are copied, so a longer scratch array may be passed.
	/// Goodness i is the mean of matrix values along the diagonal from (start i, prototype start),
	/// e.g. 4 values for a 4-measure part. Without a matrix all goodness values stay 0.
	/// </summary>
	public StructuralPart( int prototypeStartMeasure, int lengthInMeasures, int numRepetitions, int[] repetitionStartMeasures, float[,] matrix = null )
	{
		PrototypeStartMeasure = prototypeStartMeasure;
		LengthInMeasures = lengthInMeasures;
		RepetitionStartMeasures = new int[numRepetitions];
		for ( int i = 0; i < numRepetitions; ++i )
			RepetitionStartMeasures[i] = repetitionStartMeasures[i];

		RepetitionGoodnesses = new float[numRepetitions];
		if ( matrix != null )
		{
			if (lengthInMeasures <= 0)
			{
				throw new ArgumentException("Length in measures must be non-negative, got " + lengthInMeasures);
			}

			var inverseLength = 1.0f / lengthInMeasures;
			for ( int i = 0; i < numRepetitions; ++i )
			{
				float sum = 0;
				for ( int j = 0; j < lengthInMeasures; j++ )
				{
					sum += matrix[RepetitionStartMeasures[i] + j, PrototypeStartMeasure + j];
				}
				RepetitionGoodnesses[i] = sum * inverseLength;
			}
		}
	}

	public static List<StructuralPart> FromChroma( float[][] chroma )
	{
		if ( chroma == null )
			return null;

		if ( chroma.Length < 8 )
		{
			return null;
		}

		var result = new List<StructuralPart>();

		// measuresRange sets the span given to CumulateDiagonals, the spacing of picked rows and
		// part of each part's length; measuresReserved and -initialLearningRate go to the helpers
		// that overwrite matrix edges and the cells around the main diagonal.
		const int measuresRange = 4;
		const int measuresReserved = 3;
		const float initialLearningRate = 4.0f;

		var matrix = Matrix.CalculateSelfSimilarityMatrix( chroma );
		var width = matrix.GetLength( 0 );

		var combinationMatrix = Matrix.CumulateDiagonals( matrix, measuresRange );
		
		float[] matrixColumnMeans = null;
		var matrixMean = Matrix.CalculateMatrixColumnMeans( combinationMatrix, ref matrixColumnMeans );
		Matrix.SetValuesForLastColumnsAndRowsOfSquareMatrix( combinationMatrix, measuresReserved, -initialLearningRate );
		Matrix.SetValuesAroundMainDiagonal( combinationMatrix, measuresReserved, -initialLearningRate );

		var repetitionMatrix = new bool[width, width];

		int initialColumn = 0;
		int initialRow = 0;
		var maxMatrixElement = Matrix.FindMaxInLowerTriangle( combinationMatrix, ref initialColumn, ref initialRow );
		// E.g. maximum 10 and mean 5 give a threshold of 9.
		var threshold = maxMatrixElement - 0.2f * ( maxMatrixElement - matrixMean );// defined as 1/5 of the difference between the maximum and the mean

		var scores = new float[width];
		var farApartElements = new int[width / measuresRange + 1];
		var maxFarApablyElements = 0;
		var numberOfFoundPatterns = 0;
		while ( true )
		{
			// determine the column with the best score
			var maxScore = -1.0f;
			var column = 0;
			// A column qualifies if any cell on or below the diagonal beats the threshold; its
			// score is the summed excess at its far-apart rows. Strict comparison makes ties go to
			// the lowest column.
			for ( var j = 0; j < width; j++ )
			{
				scores[j] = 0;
				bool fits = false;
				for ( var i = j; i < width; i++ )
				{
					if ( combinationMatrix[i, j] > threshold )
					{
						fits = true;
						break;
					}
				}

				if ( fits )
				{
					maxFarApablyElements = Matrix.FindFarApartElementsAboveThresholdInMatrixColumn( combinationMatrix, j, threshold, measuresRange, farApartElements );

					// calculate the score for this column
					for ( var k = 0; k < maxFarApablyElements; k++ )
					{
						scores[j] += combinationMatrix[farApartElements[k], j] - threshold;
					}
				}

				// store the column with the maximum score
				if ( maxScore < scores[j] )
				{
					maxScore = scores[j];
					column = j;
				}
			}

			// stop when it doesn't find any more pattern
			if ( maxScore <= 0 )
				break;
			++numberOfFoundPatterns;

			maxFarApablyElements = Matrix.FindFarApartElementsAboveThresholdInMatrixColumn( combinationMatrix, column, threshold, measuresRange, farApartElements );
			// The chosen column is appended after its rows, so it is shifted with them and becomes
			// the last repetition start.
			farApartElements[maxFarApablyElements] = column;
			int xSkewStep = 0;
			int ySkewStep = 0;
			bool truncateY = false;

			var distanceFactors = new float[2];
			// E.g. maximum 10, mean 5 and range 4 give (10 - 2) / 4 = 2.
			var newLearningRate = ( maxMatrixElement - 0.4f * ( maxMatrixElement - matrixMean ) ) / measuresRange;
			do
			{
				Matrix.WipeReservedRowsAndColumns( repetitionMatrix, combinationMatrix, farApartElements, maxFarApablyElements, -initialLearningRate, ySkewStep, xSkewStep, truncateY, measuresRange );

				// Pass 0 tries one more step past the end of the match, pass 1 one more step
				// before its start; each factor is the mean matrix value at the shifted cells, and
				// a cell out of range or marked in repetitionMatrix sets it to -4 * width.
				for ( int positive = 0; positive <= 1; ++positive )
				{
					int skip;
					if ( positive == 0 )
					{
						++xSkewStep;
						skip = measuresReserved + xSkewStep;
					}
					else
					{
						++ySkewStep;
						skip = -ySkewStep;
					}

					distanceFactors[positive] = 0;
					for ( var i = 0; i < maxFarApablyElements; i++ )
					{
						int row = farApartElements[i];
						if ( row + skip >= width || column + skip >= width ||
							row + skip < 0 || column + skip < 0 || repetitionMatrix[row + skip, column + skip] )
						{
							distanceFactors[positive] = -4 * width;
						}
						else
						{
							distanceFactors[positive] += matrix[row + skip, column + skip];
						}
					}
					distanceFactors[positive] /= maxFarApablyElements;
				}

				// The weaker side's trial step is undone; the loop goes on while either side
				// reaches newLearningRate.
				truncateY = distanceFactors[0] > distanceFactors[1];
				if ( truncateY )
				{
					--ySkewStep;
				}
				else
				{
					--xSkewStep;
				}
			} while ( distanceFactors[0] >= newLearningRate || distanceFactors[1] >= newLearningRate );

			// At exit both trial steps failed, so the one the loop kept is undone as well.
			if ( truncateY )
			{
				--xSkewStep;
			}
			else
			{
				--ySkewStep;
			}

			// Every start, the chosen column included, moves back by ySkewStep; the length is
			// ySkewStep + measuresRange + xSkewStep, e.g. 1 + 4 + 2 = 7 measures.
			for ( int i = 0; i <= maxFarApablyElements; ++i )
			{
				farApartElements[i] -= ySkewStep;
			}
			var currentPart = new StructuralPart( column - ySkewStep, ySkewStep + measuresRange + xSkewStep, maxFarApablyElements + 1, farApartElements, matrix );
			result.Add( currentPart );
		}
		return result;
	}
}
