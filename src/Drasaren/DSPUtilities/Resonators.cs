/*
 * Wraps a native bank of resonators built from integer periods, gains and one decay value. Process
 * runs an input slice through the bank into an output slice. It reports one energy value and can
 * also fill an optional states array. GetState copies one resonator's state out, and
 * ChangeResonatorParametersAndReset swaps the parameters while clearing state. Every array crosses
 * with a zero offset and its full length as the count.
 */
using System;
using System.Runtime.InteropServices;

namespace Drasaren.DSPUtilities
{
	public class Resonators : NativeWrapper
	{
		/// <summary>
		/// The empty GCHandle array means nothing is pinned for the object's lifetime; the
		/// parameter arrays are only marshalled for the duration of the init call.
		/// </summary>
		public Resonators(int[] periods, float[] gains, float decay)
			: base(ResonatorsInit(periods, UIntPtr.Zero, NativeWrapper.ToSizeT(periods.Length), gains, UIntPtr.Zero, NativeWrapper.ToSizeT(gains.Length), decay), new GCHandle[0])
		{
		}

		protected override void NativeDispose()
		{
			ResonatorsDestroy(base.NativeHandle);
		}

		public void Reset()
		{
			ResonatorsReset(base.NativeHandle);
		}

		public void Process(ArraySlice input, out float energy, ArraySlice output, float[] states = null)
		{
			// A local is needed because an out parameter cannot be passed by ref before it is
			// assigned.
			float result = 0f;
			// When states is null, a count of zero goes with it, so the native side receives no
			// state buffer.
			ResonatorsProcess(base.NativeHandle, input.Data, NativeWrapper.ToSizeT(input.Offset), NativeWrapper.ToSizeT(input.Count), output.Data, NativeWrapper.ToSizeT(output.Offset), NativeWrapper.ToSizeT(output.Count), states, UIntPtr.Zero, NativeWrapper.ToSizeT(states != null ? states.Length : 0), ref result);
			energy = result;
		}

		public void GetState(int index, float[] state, bool normalize = false)
		{
			// The caller sizes state, and its whole length is passed as the count; normalize is
			// forwarded unchanged.
			ResonatorsGetState(base.NativeHandle, index, state, UIntPtr.Zero, NativeWrapper.ToSizeT(state.Length), normalize);
		}

		public void ChangeResonatorParametersAndReset(int[] periods, float[] gains, float decay)
		{
			// Periods and gains are sent with separate counts, so arrays of different lengths
			// reach the native side as they are.
			ResonatorsChangeParametersAndReset(base.NativeHandle, periods, UIntPtr.Zero, NativeWrapper.ToSizeT(periods.Length), gains, UIntPtr.Zero, NativeWrapper.ToSizeT(gains.Length), decay);
		}

		[DllImport("PrivarenDSP")]
		private static extern UIntPtr ResonatorsInit(int[] periods, UIntPtr periodsOffset, UIntPtr periodsCount, float[] gains, UIntPtr gainsOffset, UIntPtr gainsCount, float decay);

		[DllImport("PrivarenDSP")]
		private static extern void ResonatorsDestroy(UIntPtr handle);

		[DllImport("PrivarenDSP")]
		private static extern void ResonatorsReset(UIntPtr handle);

		[DllImport("PrivarenDSP")]
		private static extern void ResonatorsProcess(UIntPtr handle, float[] input, UIntPtr inputOffset, UIntPtr inputCount, float[] output, UIntPtr outputOffset, UIntPtr outputCount, float[] states, UIntPtr statesOffset, UIntPtr statesCount, ref float energy);

		[DllImport("PrivarenDSP")]
		private static extern void ResonatorsGetState(UIntPtr handle, int index, float[] state, UIntPtr stateOffset, UIntPtr stateCount, bool normalize);

		[DllImport("PrivarenDSP")]
		private static extern void ResonatorsChangeParametersAndReset(UIntPtr handle, int[] periods, UIntPtr periodsOffset, UIntPtr periodsCount, float[] gains, UIntPtr gainsOffset, UIntPtr gainsCount, float decay);
	}
}
