/*
 * Passes the native handles of a spectrum file and its chunks to their destroy functions on
 * disposal, and reads one chunk frame into a caller-supplied slice.
 */
using System;

namespace Privaren.Analysis
{
	public partial class SpectrumFile : NativeWrapper
	{
		protected override void NativeDispose()
		{
			SpectrumFileDestroy(NativeHandle);
		}

		public partial class Chunk : NativeWrapper
		{
			protected override void NativeDispose()
			{
				SpectrumFileReaderChunkDestroy(NativeHandle);
			}

			public int NumberOfFrames
			{
				get
				{
					return Info.FramesPerChunk;
				}
			}

			public void ReadFrame(int frameIndex,
								  double timeInSeconds,
								  ArraySlice outputFrameSlice)
			{
				// Valid indexes run from 0 to FramesPerChunk minus one, so with 64 frames, index
				// 64 throws.
				if (frameIndex < 0 || frameIndex >= NumberOfFrames)
					throw new IndexOutOfRangeException();

				SpectrumFileChunkReadFrame(
					NativeHandle,
					frameIndex,
					timeInSeconds,
					outputFrameSlice);
			}
		}
	}
}
