/*
 * Wraps native spectrum-file and chunk handles, freeing each with its own native destroy call on
 * disposal, and reads single chunk frames into a caller's array slice.
 */
using System;
using System.Runtime.InteropServices;

namespace Privaren.Analysis
{
	public partial class SpectrumFile : NativeWrapper
		{
		[DllImport(dllPath)] private static extern void SpectrumFileDestroy(UIntPtr spectrumFile);

		protected override void NativeDispose() { SpectrumFileDestroy(NativeHandle); }

		public partial class Chunk : NativeWrapper
			{
			[DllImport(dllPath)] private static extern void SpectrumFileChunkReadFrame(UIntPtr chunk, Int32 frameIndex, Double time, Single[] buffer, UIntPtr sliceOffset, UIntPtr sliceCount);
			[DllImport(dllPath)] private static extern void SpectrumFileReaderChunkDestroy(UIntPtr spectrumFileReaderChunk);

			protected override void NativeDispose() { SpectrumFileReaderChunkDestroy(NativeHandle); }

			public Int32 NumberOfFrames => FramesPerChunk;

			public void ReadFrame(Int32 frameIndex, Double time, ArraySlice slice) {
				// Valid indices run from 0 to NumberOfFrames-1, so with 8 frames per chunk, index
				// 8 throws before any native call.
				if (frameIndex < 0 || frameIndex >= this.NumberOfFrames)
					throw new IndexOutOfRangeException();

				// The slice's offset and count are converted to native sizes, giving the native
				// reader its position within the shared buffer.
				SpectrumFileChunkReadFrame(NativeHandle, frameIndex, time, slice.Data, ToSizeT(slice.Offset), ToSizeT(slice.Count));
				}
			}
		}
}
