using System;
using System.Runtime.InteropServices;

namespace Privaren.Analysis
{
	/// <summary>
	/// The opening half of SpectrumFile: a stored spectrogram of the playback audio, read through
	/// PrivarenDSP a chunk of FramesPerChunk frames at a time. Frame f holds the spectrum at
	/// f * FrameHop / SampleRate seconds.
	/// </summary>
	public partial class SpectrumFile
	{
		const string dllPath = "PrivarenDSP";

		public readonly int SampleRate;
		public readonly int FrameHop;
		public readonly int NumberOfFrames;
		public readonly int FramesPerChunk;

		[StructLayout(LayoutKind.Sequential)]
		struct Info
		{
			public Int32 SampleRate;
			public Int32 FrameHop;
			public Int32 NumberOfFrames;
			public Int32 FramesPerChunk;
		}

		[DllImport(dllPath)] private static extern UIntPtr SpectrumFileOpen(NativeFileRegion.Handle file);
		[DllImport(dllPath)] private static extern Info SpectrumFileGetInfo(UIntPtr spectrumFile);
		[DllImport(dllPath)] private static extern UIntPtr SpectrumFileReadChunk(UIntPtr spectrumFile, Int32 chunkIndex);

		/// <summary>
		/// Throws InvalidOperationException when the file can't be opened (a zero native handle).
		/// </summary>
		public SpectrumFile(NativeFileRegion.Handle file)
			: base(SpectrumFileOpen(file))
		{
			Info info = SpectrumFileGetInfo(NativeHandle);
			SampleRate = info.SampleRate;
			FrameHop = info.FrameHop;
			NumberOfFrames = info.NumberOfFrames;
			FramesPerChunk = info.FramesPerChunk;
		}

		/// <summary>
		/// Loads chunk chunkIndex (frames chunkIndex * FramesPerChunk onwards); the caller owns and
		/// disposes it.
		/// </summary>
		public Chunk ReadChunk(int chunkIndex)
		{
			if (chunkIndex < 0 || chunkIndex * FramesPerChunk >= NumberOfFrames)
				throw new IndexOutOfRangeException();
			return new Chunk(SpectrumFileReadChunk(NativeHandle, chunkIndex), FramesPerChunk);
		}

		public partial class Chunk
		{
			readonly Int32 FramesPerChunk;

			public Chunk(UIntPtr handle, int framesPerChunk)
				: base(handle)
			{
				FramesPerChunk = framesPerChunk;
			}
		}
	}
}
