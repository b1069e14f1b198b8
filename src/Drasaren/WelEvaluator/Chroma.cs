using System;
using System.Collections.Generic;
using Drasaren.VectorToolsAPI;
using MusicScore;

namespace Drasaren.WelEvaluator
{
	public struct Chroma
	{
		public const int Count = 12;

		public readonly float[] Data;

		public Chroma(float[] data)
		{
			Data = data;
		}

		public float this[int index]
		{
			get
			{
				return Data[index];
			}
		}

		public float this[PitchClass index]
		{
			get
			{
				return Data[(int)index];
			}
		}

		public int Length { get { return Count; } }

		public static implicit operator Chroma( float[] data )
		{
			return new Chroma( data );
		}

		public class Parameters
		{
			public readonly float sampleRate;
			public readonly int frameSize;
			public readonly int frameHop;
			public readonly int minNoteMIDI;
			public readonly int maxNoteMIDI;
			public readonly int salienceBinsPerNote;

			public Parameters( float sampleRate, int frameSize, int frameHop, int minNoteMIDI = 28, int maxNoteMIDI = 99, int salienceBinsPerNote = 7 )
			{
				this.sampleRate = sampleRate;
				this.frameSize = frameSize;
				this.frameHop = frameHop;
				this.minNoteMIDI = minNoteMIDI;
				this.maxNoteMIDI = maxNoteMIDI;
				this.salienceBinsPerNote = salienceBinsPerNote;
			}
		}

		public class Buffers
		{
			public readonly Parameters parameters;
			public readonly Salience salienceObject;
			public readonly int salienceBinOffset;
			public readonly float[] frameData;
			public readonly float[] salsFreqs;
			public readonly float[] sals;
			public readonly float[] salienceWindow;
			public Buffers( Parameters parameters )
			{
				this.parameters = parameters;
				frameData = new float[parameters.frameSize];

				int salienceLength = ( parameters.maxNoteMIDI - parameters.minNoteMIDI + 1 ) * parameters.salienceBinsPerNote;
				sals = new float[salienceLength];
				salsFreqs = new float[salienceLength];

				// Odd number of bins per note around the semitone value: there is a bin for the semitone, and equal amounts of bins above and below the note. 
				//   E.g. if per note = 3, there will be bin for A4 and equal number of bins below/above. 
				//   For an even number of bins per note (e.g. 2), we want first bin to border with the semitone value and others are below that.
				salienceBinOffset = ( parameters.salienceBinsPerNote - 1 ) / 2;

				// Calculate frequency values for all the bins
				for ( int i = 0; i < salienceLength; i++ )
				{

					// Bin frequencies are relative to A4 = 440 Hz at MIDI 69; bin
					// salienceBinOffset of note minNoteMIDI lies exactly on that semitone.
					salsFreqs[i] = 440.0f * UnityEngine.Mathf.Pow( 2.0f, ( ( ( parameters.minNoteMIDI - 69.0f ) + ( i - salienceBinOffset ) / ( (float)parameters.salienceBinsPerNote ) ) / 12.0f ) );
				}

				salienceObject = new Salience( parameters.sampleRate, parameters.frameSize );

				// Create a window filter to apply for the linear interpolation to determine the final chroma at each MIDI note semitone
				int salienceWindowLength = 2 * parameters.salienceBinsPerNote - 1;
				salienceWindow = new float[salienceWindowLength];
				for ( int i = 0; i < salienceWindowLength; i++ )
				{
					// A squared Hann window of 2n-1 taps centred on the semitone bin, with n bins
					// per note.
					salienceWindow[i] = 0.5f * ( 1.0f - UnityEngine.Mathf.Cos( 2.0f * UnityEngine.Mathf.PI * ( i + 1 ) / ( salienceWindowLength + 1 ) ) );
					salienceWindow[i] *= salienceWindow[i];
				}

				// Calculate interpolated samples for the MIDI note values
				for ( int i = 0; i < parameters.salienceBinsPerNote - 1; i++ ) // Weights must add to one
				{
					// Pairs taps exactly one note apart so the two weights covering any bin
					// between neighbouring semitones sum to one.
					float normalization = salienceWindow[i] + salienceWindow[i + parameters.salienceBinsPerNote];
					salienceWindow[i] /= normalization;
					salienceWindow[i + parameters.salienceBinsPerNote] /= normalization;
				}
			}
		}

		// Average out chroma for all frames from start to end
		public static Chroma AverageChromaForPeriod( IList<Chroma> chromaSeries, Parameters parameters, TimeSpan startTime, TimeSpan endTime )
		{
			Chroma result = new Chroma( new float[Count] );

			// Convert time span to chroma frame indices

			double rate = (double)parameters.sampleRate / (double)parameters.frameHop;

			// Must be within array range
			int first = (int)( rate * startTime.TotalSeconds );
			// last is computed from first plus the end time, not from the end time alone, so
			// endTime acts as a length from startTime.
			int last = first + (int)Math.Ceiling( rate * endTime.TotalSeconds );

			first = Math.Max( first, 0 );
			last = Math.Min( last, chromaSeries.Count );

			// Add all values to the result
			for ( int i = first; i < last; ++i )
			{
				VectorAPI.ElementWiseAdd( chromaSeries[i].Data.Slice( 0, Chroma.Count ), result.Data );
			}

			// Divide by the number of frames
			int numFrames = last - first;
			if ( numFrames > 0 )
			{
				VectorAPI.MultiplyVectorByScalar( result.Data, 1.0f / numFrames );
			}

			return result;
		}

		// Calculate linearly interpolated chroma for a frame of audio using its salience.
		public static Chroma Calculate( ArraySlice frame, Parameters parameters, Buffers memory )
		{
			// Should be able to calculate for a short frame seamlessly
			frame.CopyTo( new ArraySlice( memory.frameData, 0 ) );

			// Find MIDI note spaced peaks for audio frame
			Chroma chroma = new Chroma( new float[Count] );

			int minSalienceBin = -1; // Full band => -1
			memory.salienceObject.CalculateSalience( memory.sals, memory.frameData, memory.salsFreqs, minSalienceBin, true );

			// Iterate over all MIDI notes separately
			for ( int midi = parameters.minNoteMIDI; midi <= parameters.maxNoteMIDI; midi++ )
			{
				// Pitch classes are folded by MIDI number modulo 12, so index 0 is every C.
				int chromaIndex = ( midi % Count );
				int bufferIndex = ( midi - parameters.minNoteMIDI ) * parameters.salienceBinsPerNote + memory.salienceBinOffset;

				// Determine lower and upper bounds for the buffer index
				int minIndex = bufferIndex - ( parameters.salienceBinsPerNote - 1 );
				int maxIndex = bufferIndex + ( parameters.salienceBinsPerNote - 1 );
				minIndex = ( minIndex < 0 ? 0 : minIndex );
				maxIndex = ( maxIndex >= memory.sals.Length ? memory.sals.Length - 1 : maxIndex );

				// Calculate weighted sum of the the peaks around the semitone using the window filter
				int windowIndex = parameters.salienceBinsPerNote - 1 - ( bufferIndex - minIndex );
				for ( int i = minIndex; i <= maxIndex; i++ )
				{
					chroma.Data[chromaIndex] += memory.salienceWindow[windowIndex] * memory.sals[i];
					windowIndex++;
				}
			}

			return chroma;
		}
	}
}
