/*
 * Feeds audio frames into analysers and loads precomputed analysis data from files through the
 * PrivarenDSP native library. Three FixedFrameSizeProcessor subclasses each take frames of a fixed
 * size and hop from their base class and pass one result per frame on. The waveform sampler
 * reports the absolute value of each frame's largest sample. The chroma processor runs
 * Chroma.Calculate with its Buffers. The onsets processor feeds an Onsets tracker. RoughWaveform
 * and ChromaData each open a native object only long enough to copy its contents into managed
 * arrays. SpectrumFilePreloader maps times to chunks of a spectrum file and, under one lock,
 * records which two chunks are wanted, serves frames from loaded chunks and disposes the rest.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;
using Drasaren;
using Drasaren.VectorToolsAPI;
using Drasaren.DSPUtilities;

namespace Privaren.Analysis
{
	public class RoughWaveformSampler : FixedFrameSizeProcessor
	{
		/// <summary>
		/// Frame size and hop are both frameLength, so frames do not overlap and one value is
		/// reported per frameLength samples.
		/// </summary>
		public RoughWaveformSampler(int frameLength, Action<float> onResult)
			: base(frameLength, frameLength)
		{
			this.onResult = onResult;
		}

		protected override void ProcessFrame( ArraySlice frame )
		{
			// The index is relative to the frame, so the frame's offset is added before reading Data.
			int i = VectorAPI.FindMaxValueIndex( frame );
			float value = frame.Data[frame.Offset + i];
			// The value found by FindMaxValueIndex is reported as a magnitude, e.g. a frame of
			// {-0.2, 0.5, 0.1} reports 0.5.
			float Abs = value > 0 ? value : -value;
			onResult( Abs );
		}

		Action<float> onResult;
	}

	public class ChromaProcessor : FixedFrameSizeProcessor
	{
		/// <summary>
		/// Size and hop come from the Buffers' own parameters, so incoming frames match the arrays
		/// Calculate fills. Calculate overwrites memory.frameData and memory.sals on every frame,
		/// so one Buffers instance can serve only one call at a time.
		/// </summary>
		public ChromaProcessor( Drasaren.WelEvaluator.Chroma.Buffers memory, Action<Drasaren.WelEvaluator.Chroma> onResult )
			: base( memory.parameters.frameSize, memory.parameters.frameHop )
		{
			this.memory = memory;
			this.onResult = onResult;
		}

		protected override void ProcessFrame( ArraySlice frame )
		{
			// Calculate allocates a new 12-element array per frame, so onResult may keep the
			// result without copying it.
			Drasaren.WelEvaluator.Chroma chroma = Drasaren.WelEvaluator.Chroma.Calculate(frame, memory.parameters, memory);
			onResult( chroma );		
		}

		Drasaren.WelEvaluator.Chroma.Buffers memory;
		Action<Drasaren.WelEvaluator.Chroma> onResult;
	}

	/// <summary>
	/// Holds one amplitude value per chunk of frameSize audio samples at sampleRate; lookups turn
	/// times into indices into samples.
	/// </summary>
	public class RoughWaveform
	{
		int sampleRate;
		int frameSize;
		float[] samples;
		
		public RoughWaveform( int sampleRate, int frameSize, float[] samples )
		{
			this.sampleRate = sampleRate;
			this.frameSize = frameSize;
			this.samples = samples;
		}

		private class Native : NativeWrapper
		{
			public Native( NativeFileRegion.Handle file )
				: base( RoughWaveformFromFile( file ), new System.Runtime.InteropServices.GCHandle[0] )
			{
			}
			
			protected override void NativeDispose()
			{
				RoughWaveformDestroy( NativeHandle );
			}
			
			[System.Runtime.InteropServices.DllImport("PrivarenDSP")]
			static extern UIntPtr RoughWaveformFromFile( NativeFileRegion.Handle file );

			[System.Runtime.InteropServices.DllImport("PrivarenDSP")]
			static extern void RoughWaveformDestroy( UIntPtr data );

			[System.Runtime.InteropServices.DllImport("PrivarenDSP")]
			static extern InfoStruct RoughWaveformGetInfo( UIntPtr data );
			
			[System.Runtime.InteropServices.DllImport("PrivarenDSP")]
			static extern bool RoughWaveformGetWaveformSamples( UIntPtr data, float[] samples, UIntPtr count, UIntPtr startIndex );
						
			/// <summary>
			/// The header is read first to size the managed array, then every sample is copied in
			/// one call; if the native copy reports failure, null is returned rather than a partly
			/// filled waveform.
			/// </summary>
			public RoughWaveform CopyDataToManagedMemory()
			{
				var info = RoughWaveformGetInfo( NativeHandle );
				var samples = new float[info.NumSamples];
				// The count and start index are passed in the order of the native signature, with
				// count in the third slot: every sample, from index 0.
				if ( RoughWaveformGetWaveformSamples( NativeHandle, samples, ToSizeT( samples.Length ), UIntPtr.Zero ) )
					return new RoughWaveform( info.SampleRate, info.FrameSize, samples );
				else
					return null;
			}

			struct InfoStruct
			{
				public int SampleRate;
				public int FrameSize;
				public int NumSamples;
			}
		}

		/// <summary>
		/// The using block releases the native object after the copy, also when the copy fails or
		/// throws; callers get null on a failed copy.
		/// </summary>
		public static RoughWaveform ReadFromFile( NativeFileRegion.Handle file )
		{
			using ( var native = new Native( file ) )
			{
				return native.CopyDataToManagedMemory();
			}
		}

		/// <summary>
		/// Returns the largest chunk value between the chunks nearest to start and end, or 0 when
		/// either time lies outside the data.
		/// </summary>
		public float GetApproximateWaveformAmplitudeAtTime( TimeSpan start, TimeSpan end )
		{
            int firstChunkIndex = TimeToChunkIndex( start );
			int lastChunkIndex = TimeToChunkIndex( end );

			int numChunks = samples.Length;
			if ( firstChunkIndex < 0 || lastChunkIndex < 0 || firstChunkIndex >= numChunks || lastChunkIndex > numChunks )
				return 0;

			// When both times round to the same chunk, its value is returned directly without a
			// search.
			if ( firstChunkIndex == lastChunkIndex )
				return samples[firstChunkIndex];

			ArraySlice chunks = samples.Range( firstChunkIndex, lastChunkIndex );
			int maxIndex = VectorAPI.FindMaxValueIndex( chunks );
			return chunks.Data[chunks.Offset + maxIndex];
		}

		int TimeToChunkIndex( TimeSpan time )
		{
            int sample = (int)( time.ToSamples( sampleRate ) );
			// Rounds to the nearest chunk, e.g. sample 22050 with 1024-sample chunks gives 21.53
			// and chunk 22. Math.Round sends exact halves to the even value, so 2.5 gives 2 and
			// 3.5 gives 4.
			return (int)Math.Round( ( (float)sample / frameSize ) ); // round to nearest chunk
		}
	}

	/// <summary>
	/// A series of 12-bin chroma frames with the parameters they were computed with, loaded from a
	/// file or filled by callers.
	/// </summary>
	public class ChromaData
	{
		private struct InfoStruct
		{
			public int sampleRate;
			public int frameSize;
			public int frameHop;
			public int numFrames;
		}

		private class Native : NativeWrapper
		{
			public Native( NativeFileRegion.Handle file )
				: base( ChromaDataFromFile( file ), new System.Runtime.InteropServices.GCHandle[0] )
			{
			}

			protected override void NativeDispose()
			{
				ChromaDataDestroy( NativeHandle );
			}

			[System.Runtime.InteropServices.DllImport("PrivarenDSP")]
			static extern UIntPtr ChromaDataFromFile( NativeFileRegion.Handle file );

			[System.Runtime.InteropServices.DllImport("PrivarenDSP")]
			static extern void ChromaDataDestroy( UIntPtr data );

			[System.Runtime.InteropServices.DllImport("PrivarenDSP")]
			static extern InfoStruct ChromaDataGetInfo( UIntPtr data );

			[System.Runtime.InteropServices.DllImport("PrivarenDSP")]
			static extern bool ChromaDataGetFrame( UIntPtr data, int frameIndex, float[] chroma, UIntPtr count, UIntPtr startIndex );

			public ChromaData CopyDataToManagedMemory()
			{
				var info = ChromaDataGetInfo( NativeHandle );
				// The header carries only rate, frame size and hop, so the MIDI range and bins per
				// note take the Parameters defaults.
				var parameters = new Drasaren.WelEvaluator.Chroma.Parameters( info.sampleRate, info.frameSize, info.frameHop );
				var result = new ChromaData( parameters );

				for ( int frameIndex = 0; frameIndex < info.numFrames; ++frameIndex )
				{
					float[] chroma = new float[Drasaren.WelEvaluator.Chroma.Count];
					ChromaDataGetFrame( NativeHandle, frameIndex, chroma, ToSizeT( chroma.Length ), UIntPtr.Zero );
					// The float[] becomes a Chroma through its implicit operator, which wraps the
					// array without copying.
					result.ChromaFrames.Add( chroma );
				}

				return result;
			}
		}

		public ChromaData(Drasaren.WelEvaluator.Chroma.Parameters parameters)
		{
			Parameters = parameters;
			ChromaFrames = new List<Drasaren.WelEvaluator.Chroma> ();
		}

		public Drasaren.WelEvaluator.Chroma.Parameters Parameters { get; private set; }
		public List<Drasaren.WelEvaluator.Chroma> ChromaFrames { get; private set; }

		// For DSP:ed chroma: recreate the parameter object
		public static Drasaren.WelEvaluator.Chroma.Parameters CreateParameters( int sampleRate, TimeSpan _windowLength )
		{
			// The hop is half the frame, giving 50% overlap, e.g. a 2048-sample frame gets a
			// 1024-sample hop.
			int frameSize = MathAPI.NearestPowerOfTwo( _windowLength.ToSamples( sampleRate ) );
			int hopSize = frameSize / 2;
			return new Drasaren.WelEvaluator.Chroma.Parameters( sampleRate, frameSize, hopSize );
		}

		public TimeSpan Duration
		{
			get
			{
				// Counts one hop per frame, e.g. 1000 frames with a 1024 hop at 44100 Hz give
				// about 23.2 s.
				double frameLength = (double)( Parameters.frameHop ) / (double)( Parameters.sampleRate );
				return ( ChromaFrames.Count * frameLength ).SecondsToTimeSpan();
			}
		}

		public static ChromaData ReadFromFile( NativeFileRegion.Handle file )
		{
			using ( var native = new Native( file ) )
			{
				return native.CopyDataToManagedMemory();
			}
		}
	}
	
	/// <summary>
	/// Frame size and hop come from the Onsets object itself, so every frame matches what it
	/// expects.
	/// </summary>
	public class OnsetsProcessor : FixedFrameSizeProcessor
	{
		public OnsetsProcessor( Drasaren.MeterTracker.Onsets onsets )
			: base( onsets.FrameSz, onsets.FrameHop )
		{
			this.onsets = onsets;
		}

        protected override void ProcessFrame( ArraySlice frame )
		{
			onsets.ProcessOneFrame( frame, 0f, 0.01f );
		}

		Drasaren.MeterTracker.Onsets onsets;
	}

	public partial class SpectrumFilePreloader : IDisposable, Drasaren.WelEvaluator.CrosstalkDataAligner.ISpectrumProvider
	{
		/// <summary>
		/// Maps a time to a frame of the file, then to its chunk and the frame's position in that
		/// chunk; both are null before the first or after the last frame. E.g. at 44100 Hz, hop 512
		/// and 100 frames per chunk, 2 s is frame floor(172.27) = 172, chunk 1, position 72.
		/// </summary>
		struct FileSpaceT
		{
			public FileSpaceT(SpectrumFile file, TimeSpan t)
			{
				int s = (int)Math.Floor(t.TotalSeconds * file.SampleRate / file.FrameHop);
				if (s < 0 || s >= file.NumberOfFrames)
				{
					ChunkIndex = null;
					FrameIndexInChunk = null;
				}
				else
				{
					ChunkIndex = (int)Math.Floor((double)s / file.FramesPerChunk);
					int offset = ChunkIndex == null? 0 : ChunkIndex.Value * file.FramesPerChunk;
					FrameIndexInChunk = s - offset;
				}
			}

			public readonly int? ChunkIndex;
			public readonly int? FrameIndexInChunk;
		}

		/// <summary>
		/// Two slots: the chunk at the current time and the chunk PreloadThreshold ahead.
		/// </summary>
		const int MaxCachedChunks = 2;

		readonly Thread preloadingThread = null;
		readonly object syncObject = new object();
		readonly AutoResetEvent preloadingEvent = new AutoResetEvent(false);
		/// <summary>
		/// Written under syncObject; ReleaseUnusedChunks keeps only the chunks listed here, and
		/// null means no chunk.
		/// </summary>
		readonly int?[] preloadingChunkIndices = new int?[MaxCachedChunks];
		/// <summary>
		/// Volatile, so the preloading thread sees the false written by Dispose without taking the
		/// lock.
		/// </summary>
		volatile bool keepPreloadingThreadAlive = false;
		public TimeSpan PreloadThreshold { get; }

		/// <summary>
		/// When both chunks match the last request nothing is signalled, so calling this for every
		/// frame costs only two index computations; null entries compare equal, so times outside
		/// the file are handled too.
		/// </summary>
		public void PreloadIfNecessary( TimeSpan t )
		{
			var r1 = new FileSpaceT(file, t);
			var r2 = new FileSpaceT(file, t + PreloadThreshold);
			lock ( syncObject )
			{
				if (preloadingChunkIndices[0] == r1.ChunkIndex && preloadingChunkIndices[1] == r2.ChunkIndex)
				{
					return;
				}

				preloadingChunkIndices[0] = r1.ChunkIndex;
				preloadingChunkIndices[1] = r2.ChunkIndex;

				preloadingEvent.Set();
			}
		}

		/// <summary>
		/// Returns false and leaves output untouched when t is outside the file or its chunk is not
		/// loaded; holding the lock keeps ReleaseUnusedChunks from disposing the chunk mid-read.
		/// </summary>
		public bool ReadFrame( TimeSpan t, double phase, ArraySlice output )
		{
			var r1 = new FileSpaceT(file, t);

			lock ( syncObject )
			{
				var memory = r1.ChunkIndex.HasValue ? Memory[r1.ChunkIndex.Value] : null;
				if (memory == null)
				{
					return false;
				}

				memory.ReadFrame(r1.FrameIndexInChunk.Value, phase, output);
				return true;
			}
		}

		/// <summary>
		/// The thread is woken and joined before any chunk is freed, so nothing can use a chunk
		/// while it is disposed; clearing the indices first makes ReleaseUnusedChunks treat every
		/// chunk as unneeded.
		/// </summary>
		public void Dispose()
		{
			keepPreloadingThreadAlive = false;
			preloadingEvent.Set(); // in case it is still waiting, wake it up so that it can exit
			preloadingThread.Join();

			IListExtensions.Fill<int?>(preloadingChunkIndices, null);
			ReleaseUnusedChunks();

			Disposable.SafeDispose(ref file);
		}

        private void ReleaseUnusedChunks()
		{
			lock ( syncObject )
			{
				for (var i = 0; i < Memory.Length; i++)
				{
                    // A chunk is kept only when a requested index equals its slot; null entries
                    // never match.
                    bool chunkIsNeeded = Array.Exists(preloadingChunkIndices, cI => cI == i && cI != null);
					if ( ( !chunkIsNeeded ) && ( Memory[i] != null ) )
					{
						Memory[i].Dispose();
						Memory[i] = null;
					}
				}
			}
		}
    }
}
