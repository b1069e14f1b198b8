/*
 * Wraps a native onset-analysis library through P/Invoke. An Onsets object owns a native context,
 * created in its constructor and freed in NativeDispose. Process analyses a whole buffer in one
 * call. ProcessOneFrame feeds a single frame of exactly FrameSz samples, and ProcessAcrossTime
 * returns a Result from the context without new input. Every native result pointer is wrapped in a
 * Result, which takes ownership, caches its sample rate and its band and frame counts, and reads
 * values by band and hop. A Result can also be loaded from a file region handle.
 */
using Handle = NativeFileRegion.Handle;
using System;
using System.Runtime.InteropServices;

namespace Drasaren.MeterTracker
{
	public class Onsets : NativeWrapper
	{
		public class Result : NativeWrapper
		{
			public readonly int SampleRate;
			public readonly int Bands;
			public readonly int Frames;

			// constructor assumes ownership of an already allocated native handle
			public Result(UIntPtr nativePtrHandle)
				: base(nativePtrHandle)
			{
				// Dimensions are read once here, so Bands and Frames stay fixed for the life of
				// the result.
				ResultInfo info = OnsetsGetResultInfo(NativeHandle);
				SampleRate = info.SampleRate;
				Bands = info.Bands;
				Frames = info.Frames;
			}

			protected override void NativeDispose()
			{
				OnsetsResultDestroy(NativeHandle);
			}

			/// <summary>
			/// Each read crosses into native code, and band and hop are passed through unchanged,
			/// so callers keep them below Bands and Frames.
			/// </summary>
			public float this[int band, int hop] { get { return OnsetsResultValue(NativeHandle, band, hop); } }

			public static Result ReadFromFile(Handle regionHandle)
			{
				// The native pointer from the file becomes owned by the new Result, which destroys
				// it on dispose.
				return new Result(OnsetsResultFromFile(regionHandle));
			}
		}

		public readonly int FrameSz;
		public readonly int FrameHop;
		public readonly float EnvelopeSamplingRate;

		public Onsets(int sampleRate, int baseFFT_Sz, int frameSz, int bands)
			: base(OnsetsInit(sampleRate, baseFFT_Sz, frameSz, bands))
		{
			FrameSz = frameSz;
			// Hop and envelope rate come from the native context after init rather than being
			// derived here.
			FrameHop = OnsetsFrameHop(NativeHandle);
			EnvelopeSamplingRate = OnsetsEnvelopeSamplingRate(NativeHandle);
		}

		protected override void NativeDispose()
		{
			OnsetsDestroy(NativeHandle);
		}

		public Result Process(float[] x)
		{
			// Offset zero and the full length mean the whole array is analysed in one pass.
			return new Result(OnsetsProcess(NativeHandle, x, System.UIntPtr.Zero, ToSizeT(x.Length)));
		}

		public void ProcessOneFrame(ArraySlice x, float dbRmsEnvFloorForMinZcr, float dbRmsEnvFloorForMinSf)
		{
			// Only exact frames are accepted; for example, with frameSz 1024 the slice Count must
			// be 1024.
			if (x.Count != FrameSz) throw new ArgumentException("xin.Count doesn't match FrameSz");
			// The slice's backing array goes across with its offset and count, so native code
			// reads only that window.
			OnsetsProcessOneFrame(NativeHandle, x.Data, ToSizeT(x.Offset), ToSizeT(x.Count), dbRmsEnvFloorForMinZcr, dbRmsEnvFloorForMinSf);
		}

		public Result ProcessAcrossTime()
		{
			return new Result(OnsetsProcessAcrossTime(NativeHandle));
		}

		#region PInvoke

		[DllImport("PrivarenDSP")]
		private static extern UIntPtr OnsetsInit(int sampleRate, int baseFFT_Sz, int frameSz, int bands);

		[DllImport("PrivarenDSP")]
		private static extern void OnsetsDestroy(UIntPtr context);
		
		[DllImport("PrivarenDSP")]
		private static extern int OnsetsFrameHop(UIntPtr context);

		[DllImport("PrivarenDSP")]
		private static extern float OnsetsEnvelopeSamplingRate(UIntPtr context);

		[DllImport("PrivarenDSP")]
		private static extern UIntPtr OnsetsProcess(UIntPtr context, float[] x, System.UIntPtr xOffset, System.UIntPtr xN);

		[DllImport("PrivarenDSP")]
		private static extern void OnsetsProcessOneFrame(UIntPtr context, float[] x, System.UIntPtr xOffset, System.UIntPtr xN, float dbRmsEnvFloorForMinZcr, float dbRmsEnvFloorForMinSf);

		[DllImport("PrivarenDSP")]
		private static extern UIntPtr OnsetsProcessAcrossTime(UIntPtr context);

		[DllImport("PrivarenDSP")]
		private static extern UIntPtr OnsetsResultFromFile(Handle regionHandle);

		[DllImport("PrivarenDSP")]
		private static extern void OnsetsResultDestroy(UIntPtr contextResult);

		[DllImport("PrivarenDSP")]
		private static extern ResultInfo OnsetsGetResultInfo(UIntPtr contextResult);

		[DllImport("PrivarenDSP")]
		private static extern float OnsetsResultValue(UIntPtr contextResult, int band, int hop);

		/// <summary>
		/// Returned by value from OnsetsGetResultInfo, so the field order must match the native
		/// struct.
		/// </summary>
		private struct ResultInfo
		{
			public int SampleRate;
			public int Bands;
			public int Frames;
		}

		#endregion
	}
}
