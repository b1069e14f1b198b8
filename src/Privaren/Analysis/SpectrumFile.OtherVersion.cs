/*
 * Ties a spectrum file and its nested chunk type to native handles that are released on disposal,
 * and reads single chunk frames through a native call into a caller-supplied array slice.
 */
using System;
using System.Linq;

namespace Privaren.Analysis
{
    public partial class SpectrumFile : NativeWrapper
    {
        protected override void NativeDispose()
        {
            SpectrumFileDestroy (NativeHandle);
        }

        public class Chunk : NativeWrapper
        {
            protected override void NativeDispose()
            {
                SpectrumFileReaderChunkDestroy(NativeHandle);
            }

            /// <summary>
            /// See <see cref="SpectrumFileFormat.FramesPerChunk"/>
            /// </summary>
            public int NumberOfFrames
            {
                get { return SpectrumFileFormat.FramesPerChunk; }
            }

            public void ReadFrame(int frameIndex, double time, ArraySlice dest)
            {
                // Valid indices run from zero to one below the format's fixed frames-per-chunk
                // count; anything else throws before native code sees it.
                if (frameIndex < 0 || frameIndex >= NumberOfFrames) {
                    throw new IndexOutOfRangeException();
                }

                SpectrumFileChunkReadFrame(NativeHandle, frameIndex, time, dest.Data, ToSizeT(dest.Offset), ToSizeT(dest.Count));
            }
        }
    }
}
