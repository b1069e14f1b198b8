/*
 * Wraps single-precision vector routines from the native PrivarenDSP library and adds a few
 * managed helpers built on them. Each public wrapper breaks an ArraySlice into its backing array,
 * start offset and element count, turns offset and count into native sizes with
 * NativeWrapper.ToSizeT, and passes them on unchanged. Routines that return a Single go through
 * CheckForHigh, which throws when the native result is NaN. The alias methods map in-place forms
 * onto the three-slice forms. The managed code adds integer statistics, a geometric mean, a
 * running sum, polar/cartesian conversion over a range of interleaved frequency bins, FFT
 * convolution through FFTHandle, copying out of a ring buffer, and magnitudes of interleaved
 * complex values.
 */
using Drasaren.FFT;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Drasaren.VectorToolsAPI
{
    /// <summary>
    /// Managed wrappers for the native VectorTools methods.
    /// </summary>
    public static class VectorAPI
    {
        /// <summary>
        /// Shared logger for this class; FindMaxValueIndex reports an empty range through it.
        /// </summary>
        public static readonly YLog Log = new YLog("VectorAPI", YLog.Level.Error);
        #region Imported Methods

        #region Arithmetic

        /// <summary>
        /// Every import takes each vector as the whole managed array plus a start offset and an
        /// element count. Input and output counts are passed separately, and nothing on the managed
        /// side checks that they agree or fit the array.
        /// </summary>
        [DllImport("PrivarenDSP")]
        private static extern void VectorElementWiseMultiply(
            Single[] pInputVector1,
            UIntPtr offsetOfInputToProcess1,
            UIntPtr numberOfElementsToProcess1,
            Single[] pInputVector2,
            UIntPtr offsetOfInputToProcess2,
            UIntPtr numberOfElementsToProcess2,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        /// <summary>
        /// FDConvolution calls this with the flag set to true on the output of RealFFT.
        /// </summary>
        [DllImport("PrivarenDSP")]
        private static extern void VectorElementWiseComplexMultiply(
            Single[] pInputVector1,
            UIntPtr offsetOfInputToProcess1,
            UIntPtr numberOfElementsToProcess1,
            Single[] pInputVector2,
            UIntPtr offsetOfInputToProcess2,
            UIntPtr numberOfElementsToProcess2,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore,
            Boolean skipMultiplicationForTheDCAndNyquistFrequencyFlag);

        [DllImport("PrivarenDSP")]
        private static extern void VectorElementWiseAdd(
            Single[] pInputVector1,
            UIntPtr offsetOfInputToProcess1,
            UIntPtr numberOfElementsToProcess1,
            Single[] pInputVector2,
            UIntPtr offsetOfInputToProcess2,
            UIntPtr numberOfElementsToProcess2,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        [DllImport("PrivarenDSP")]
        private static extern void VectorElementWiseSquare(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        [DllImport("PrivarenDSP")]
        private static extern void VectorElementWiseSqrt(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        [DllImport("PrivarenDSP")]
        private static extern void VectorElementWiseDivide(
            Single[] pInputVector1,
            UIntPtr offsetOfInputToProcess1,
            UIntPtr numberOfElementsToProcess1,
            Single[] pInputVector2,
            UIntPtr offsetOfInputToProcess2,
            UIntPtr numberOfElementsToProcess2,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        /// <summary>
        /// Unlike the other imports, this one gets an extra signed Int32 argument instead of a
        /// second size.
        /// </summary>
        [DllImport("PrivarenDSP")]
        private static extern void VectorFill(
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore,
            Single scalarToStore,
            Int32 skipByElements);

        [DllImport("PrivarenDSP")]
        private static extern void VectorScalarMultiply(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single scalarMultiplier,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        [DllImport("PrivarenDSP")]
        private static extern void VectorScalarAdd(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single scalarToBeAdded,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        [DllImport("PrivarenDSP")]
        private static extern void VectorClampBelow(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single limit,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        [DllImport("PrivarenDSP")]
        private static extern void VectorClampAbove(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single limit,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        [DllImport("PrivarenDSP")]
        private static extern void VectorPolarToCartesian(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        [DllImport("PrivarenDSP")]
        private static extern void VectorCartesianToPolar(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single[] pOutputVector,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfElementsToStore);

        /// <summary>
        /// Writes indexes into an Int32 array rather than a Single array. The Single return value
        /// is the only part the wrapper checks.
        /// </summary>
        [DllImport("PrivarenDSP")]
        private static extern Single VectorWeightedMedian(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single[] pWeightVector,
            UIntPtr offsetOfWeightsToProcess,
            UIntPtr numberOfWeightsToProcess,
            Single weightThreshold,
            Int32[] pOutputIndexes,
            UIntPtr offsetOfOutputWhereToStore,
            UIntPtr numberOfIndexesToStore);

        [DllImport("PrivarenDSP")]
        private static extern Single VectorSumOfElements(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess);

        [DllImport("PrivarenDSP")]
        private static extern Single VectorSumOfSquares(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess);

        /// <summary>
        /// The default value is handed to the native code together with the range. The managed
        /// wrapper substitutes nothing itself.
        /// </summary>
        [DllImport("PrivarenDSP")]
        private static extern Single VectorMaxValue(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single defaultValueIfVectorEmpty);

        [DllImport("PrivarenDSP")]
        private static extern Single VectorMinValue(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess,
            Single defaultValueIfVectorEmpty);

        /// <summary>
        /// Returns an index counted from the start of the slice. GeometricMean adds input.Offset to
        /// it before indexing Data.
        /// </summary>
        [DllImport("PrivarenDSP")]
        private static extern UIntPtr VectorMaxValueIndex(
            Single[] pInputVector,
            UIntPtr offsetOfInputToProcess,
            UIntPtr numberOfElementsToProcess);

        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// Like the other wrappers in this region, it is a pass-through that does no length or null
        /// checks. Output.Count goes to the native side as given.
        /// </summary>
        public static void ElementWiseMultiply(ArraySlice input1, ArraySlice input2, ArraySlice output)
        {
            VectorElementWiseMultiply(
                input1.Data,
                NativeWrapper.ToSizeT(input1.Offset),
                NativeWrapper.ToSizeT(input1.Count),
                input2.Data,
                NativeWrapper.ToSizeT(input2.Offset),
                NativeWrapper.ToSizeT(input2.Count),
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        /// <summary>
        /// The two inputs and the output are interleaved complex data. The caller decides whether
        /// the first pair gets special handling through the flag.
        /// </summary>
        public static void ElementWiseComplexMultiply(ArraySlice input1, ArraySlice input2, ArraySlice output, Boolean skipMultiplicationForTheDCAndNyquistFrequencyFlag)
        {
            VectorElementWiseComplexMultiply(
                input1.Data,
                NativeWrapper.ToSizeT(input1.Offset),
                NativeWrapper.ToSizeT(input1.Count),
                input2.Data,
                NativeWrapper.ToSizeT(input2.Offset),
                NativeWrapper.ToSizeT(input2.Count),
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count),
                skipMultiplicationForTheDCAndNyquistFrequencyFlag);
        }
        public static void ElementWiseAdd(ArraySlice input1, ArraySlice input2, ArraySlice output)
        {
            VectorElementWiseAdd(
                input1.Data,
                NativeWrapper.ToSizeT(input1.Offset),
                NativeWrapper.ToSizeT(input1.Count),
                input2.Data,
                NativeWrapper.ToSizeT(input2.Offset),
                NativeWrapper.ToSizeT(input2.Count),
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        /// <summary>
        /// Squares each element into output. GetMagnitudesOfInterleavedComplexValues uses it as the
        /// first step toward magnitudes.
        /// </summary>
        public static void ElementWiseSquare(ArraySlice input, ArraySlice output)
        {
            VectorElementWiseSquare(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count),
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        public static void ElementWiseSqrt(ArraySlice input, ArraySlice output)
        {
            VectorElementWiseSqrt(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count),
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        public static void ElementWiseDivide(ArraySlice input1, ArraySlice input2, ArraySlice output)
        {
            VectorElementWiseDivide(
                input1.Data,
                NativeWrapper.ToSizeT(input1.Offset),
                NativeWrapper.ToSizeT(input1.Count),
                input2.Data,
                NativeWrapper.ToSizeT(input2.Offset),
                NativeWrapper.ToSizeT(input2.Count),
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        /// <summary>
        /// skipByElements goes through untouched. The number of slots written is taken from
        /// output.Count and output.Offset.
        /// </summary>
        public static void Fill(ArraySlice output, Single scalarToStore, Int32 skipByElements)
        {
            VectorFill(
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count),
                scalarToStore,
                skipByElements);
        }
        public static void ScalarMultiply(ArraySlice input, Single scalarMultiplier, ArraySlice output)
        {
            VectorScalarMultiply(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count),
                scalarMultiplier,
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        public static void ScalarAdd(ArraySlice input, Single scalarToBeAdded, ArraySlice output)
        {
            VectorScalarAdd(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count),
                scalarToBeAdded,
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        public static void ClampBelow(ArraySlice input, Single limit, ArraySlice output)
        {
            VectorClampBelow(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count),
                limit,
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        public static void ClampAbove(ArraySlice input, Single limit, ArraySlice output)
        {
            VectorClampAbove(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count),
                limit,
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        /// <summary>
        /// Input and output may be the same slice. The range overloads further down pass one slice
        /// as both.
        /// </summary>
        public static void PolarToCartesian(ArraySlice input, ArraySlice output)
        {
            VectorPolarToCartesian(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count),
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        public static void CartesianToPolar(ArraySlice input, ArraySlice output)
        {
            VectorCartesianToPolar(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count),
                output.Data,
                NativeWrapper.ToSizeT(output.Offset),
                NativeWrapper.ToSizeT(output.Count));
        }
        /// <summary>
        /// Index results are always written from position zero of outputIndexes, for its full
        /// length. A null outputIndexes throws at .Length before the native call. A NaN median
        /// makes CheckForHigh throw.
        /// </summary>
        public static Single WeightedMedian(ArraySlice elementsVector, ArraySlice weightsVector, Single weightThreshold, Int32[] outputIndexes)
        {
            return CheckForHigh(VectorWeightedMedian(
                elementsVector.Data,
                NativeWrapper.ToSizeT(elementsVector.Offset),
                NativeWrapper.ToSizeT(elementsVector.Count),
                weightsVector.Data,
                NativeWrapper.ToSizeT(weightsVector.Offset),
                NativeWrapper.ToSizeT(weightsVector.Count),
                weightThreshold,
                outputIndexes,
                UIntPtr.Zero,
                NativeWrapper.ToSizeT(outputIndexes.Length)));
        }
        /// <summary>
        /// A NaN sum, for example one caused by a NaN element, throws InvalidOperationException
        /// instead of being returned.
        /// </summary>
        public static Single SumOfElements(ArraySlice input)
        {
            return CheckForHigh(VectorSumOfElements(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count)));
        }
        public static Single SumOfSquares(ArraySlice input)
        {
            return CheckForHigh(VectorSumOfSquares(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count)));
        }
        /// <summary>
        /// The default is NaN. If the native call returns that default, CheckForHigh throws. Pass a
        /// real number to get a value back.
        /// </summary>
        public static Single MaxValue(ArraySlice input, Single defaultValue = Single.NaN)
        {
            return CheckForHigh(VectorMaxValue(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count),
                defaultValue));
        }
        public static Single MinValue(ArraySlice input, Single defaultValue = Single.NaN)
        {
            return CheckForHigh(VectorMinValue(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count),
                defaultValue));
        }
        /// <summary>
        /// Calls the UIntPtr overload of CheckForHigh, which returns the index as it is, so this
        /// result is never checked for NaN.
        /// </summary>
        public static UIntPtr MaxValueIndex(ArraySlice input)
        {
            return CheckForHigh(VectorMaxValueIndex(
                input.Data,
                NativeWrapper.ToSizeT(input.Offset),
                NativeWrapper.ToSizeT(input.Count)));
        }

        /// <summary>
        /// Turns NaN into InvalidOperationException. Positive and negative infinity are returned
        /// unchanged.
        /// </summary>
        private static Single CheckForHigh(Single value)
        {
            if (Single.IsNaN(value))
            {
                throw new InvalidOperationException();
            }

            return value;
        }

        /// <summary>
        /// A no-op overload for integer-sized results, so that MaxValueIndex can use the same call
        /// shape as the Single routines.
        /// </summary>
        private static UIntPtr CheckForHigh(UIntPtr value)
        {
            return value;
        }

        #endregion

        #region Naming and inconsitentcy aliases

        /// <summary>
        /// The argument order differs from Fill. numInputsToStore becomes Fill's skipByElements
        /// argument, not the number of elements stored; that number comes from output.Count.
        /// </summary>
        public static void FillWithValue(ArraySlice output, Int32 numInputsToStore, Single value)
        {
            Fill(output, value, numInputsToStore);
        }
        /// <summary>
        /// The sum overwrites the second slice, and the first is left unchanged. For example, [1,2]
        /// and [3,4] leave the second slice holding [4,6].
        /// </summary>
        public static void ElementWiseAdd(ArraySlice inplace1, ArraySlice inplace2)
        {
            ElementWiseAdd(inplace1, inplace2, inplace2);
        }
        /// <summary>
        /// The product goes into the second slice, and the first is left as it was.
        /// </summary>
        public static void ElementWiseMultiply(ArraySlice inplace1, ArraySlice inplace2)
        {
            ElementWiseMultiply(inplace1, inplace2, inplace2);
        }
        public static void ElementWiseSqrt(ArraySlice inplace)
        {
            ElementWiseSqrt(inplace, inplace);
        }
        /// <summary>
        /// Adds the scalar to every element of the slice in place.
        /// </summary>
        public static void AddScalarToVector(ArraySlice inplace, Single value)
        {
            ScalarAdd(inplace, value, inplace);
        }
        public static void MultiplyVectorByScalar(ArraySlice inplace, Single value)
        {
            ScalarMultiply(inplace, value, inplace);
        }
        /// <summary>
        /// Uses the same slice as source and destination, so the original values are lost.
        /// </summary>
        public static void ClampVectorBelow(ArraySlice inplace, Single threshold)
        {
            ClampBelow(inplace, threshold, inplace);
        }
        public static void ClampVectorAbove(ArraySlice inplace, Single threshold)
        {
            ClampAbove(inplace, threshold, inplace);
        }
        public static Single SquaredSumOfVectorElements(ArraySlice inplace)
        {
            return SumOfSquares(inplace);
        }

        #endregion


        /// <summary>
        /// Arithmetic mean of integers, summed in an Int32. The sum wraps in the default unchecked
        /// context if it passes Int32 range. Example: {1,2,4} gives 7 / 3 ≈ 2.333. An empty array
        /// gives 0f / 0f, which is NaN. A null array throws.
        /// </summary>
        public static Single average(Int32[] okDist)
        {
            // A single element is returned directly, without dividing.
            if (okDist.Length == 1) return okDist[0];
            int tmp = 0;
            foreach (var t in okDist)
                tmp += t;
            return ((float)tmp / (float)okDist.Length);
        }


        /// <summary>
        /// Population variance, meaning it divides by N and not by N − 1. Example: {1,2,4} has mean
        /// 2.333; the squared deviations 1.778 + 0.111 + 2.778 = 4.667, and 4.667 / 3 ≈ 1.556. An
        /// empty array yields NaN, because the mean is NaN and the sum is divided by zero.
        /// </summary>
        public static Single variance(Int32[] okDist)
        {
            // With one element every deviation is zero, so it returns 0 without computing the
            // mean.
            if (okDist.Length == 1) return 0;
            Single avg = average(okDist);
            Single sum = 0;
            foreach (var t in okDist)
                sum += ((t - avg) * (t - avg));
            return sum / okDist.Length;
        }

        /// <summary>
        /// Square root of the population variance. Example: {1,2,4} gives √1.556 ≈ 1.247. NaN from
        /// an empty array passes straight through.
        /// </summary>
        public static Single standardDeviation(Int32[] okDist)
        {
            Single v = variance(okDist);
            return (Single)Math.Sqrt(v);
        }


        #region Long form predcessors
        /// <summary>
        /// Computes exp(mean(log(max(x, floor)))). The floor keeps Log away from zero and negative
        /// values. Example without a multiplier: {1,4,16} has logs 0, 1.386 and 2.773, whose mean
        /// is 1.386, and exp(1.386) = 4.
        /// </summary>
        public static Single GeometricMean(ArraySlice input, float? RootMinOverMaxMultiplier = null)
        {
            Single sum = 0;
            float offset;
            // With a multiplier, the floor is that multiplier times the largest element in the
            // slice. Example: 0.5 with {1,4,16} gives a floor of 8, so the mean is taken over
            // {8,8,16}, which is ∛1024 ≈ 10.08. Without a multiplier, the floor is
            // MathConstants.sqrtEpsilon.
            if (RootMinOverMaxMultiplier != null)
                offset = RootMinOverMaxMultiplier.Value * input.Data[input.Offset + VectorAPI.FindMaxValueIndex(input)];
            else
                offset = MathConstants.sqrtEpsilon;

            // Exclusive end index in the backing array, not in the slice.
            var max = input.Offset + input.Count;
            for (int i = input.Offset; i < max; i++)
            {
                sum += Mathf.Log(Mathf.Max(input.Data[i], offset));
            }
            // An empty slice (without a multiplier) divides 0 by 0 here, and the NaN carries
            // through Exp into the result.
            sum = sum / input.Count;
            sum = Mathf.Exp(sum);
            return sum;
        }

        /// <summary>
        /// Turns the native index into an Int32 relative to the slice start. It returns -1 for an
        /// empty slice, so callers must check for that value before indexing.
        /// </summary>
        public static Int32 FindMaxValueIndex(ArraySlice input)
        {
            if (input.Count==0)
            {
                Log.Warning("FindMaxValueIndex: empty range");
                return -1;
            }
            // The cast through uint keeps the low 32 bits of the native size.
            return (int)(uint)MaxValueIndex(input);
        }


        /// <summary>
        /// Running total: output[i] is the sum of input[0..i]. Example: {1,2,3} becomes {1,3,6}.
        /// The loop runs over input.Count, so output must hold at least that many elements from its
        /// offset, since output.Count is not checked. Input and output may be the same slice,
        /// because each element is read before its slot is written.
        /// </summary>
        public static void CumulativeSum(ArraySlice input, ArraySlice output)
        {
            Single sum = 0;
            for (int i = 0; i < input.Count; i++)
            {
                sum += input.Data[i + input.Offset];
                output.Data[i + output.Offset] = sum;
            }
        }


        /// <summary>
        /// Calculates the polar form of the N first frequency bins of the input vector and stores
        /// the result on the same vector in place.
        /// </summary>
        public static void CartesianToPolar(ArraySlice input, Int32 offsetToFilterFrequencies, Int32 numberOfFrequenciesToFilter)
        {
            // Limits the number of bins to the complex pairs left after the start bin. Example: a
            // 16-float slice holds 8 pairs; starting at bin 3 with 10 bins requested gives min(5,
            // 10) = 5, so Drop(6).Take(10) is converted.
            numberOfFrequenciesToFilter = Math.Min((input.Count / 2) - offsetToFilterFrequencies, numberOfFrequenciesToFilter);

            // Bins are interleaved as real/imaginary pairs, so bin counts and bin offsets are
            // doubled to get float positions.
            ArraySlice vectorToRotate = input.Drop(offsetToFilterFrequencies*2).Take(numberOfFrequenciesToFilter*2);
            VectorAPI.CartesianToPolar(vectorToRotate, vectorToRotate);
        }


        /// <summary>
        /// Calculates the cartesian form of the N first frequency bins of the input vector and stores
        /// the result on the same vector in place.
        /// </summary>
        public static void PolarToCartesian(ArraySlice input, Int32 offsetToFilterFrequencies, Int32 numberOfFrequenciesToFilter)
        {
            // Same limiting as the cartesian-to-polar overload: the requested bin count is cut to
            // the pairs remaining after the start bin.
            numberOfFrequenciesToFilter = Math.Min((input.Count / 2) - offsetToFilterFrequencies, numberOfFrequenciesToFilter);

            ArraySlice vectorToRotate = input.Drop(offsetToFilterFrequencies*2).Take(numberOfFrequenciesToFilter*2);
            VectorAPI.PolarToCartesian(vectorToRotate, vectorToRotate);
        }


        /// <summary>
        /// Prepares an FFT convolution and uses the ifft->fft based convolution method
        /// and returns the Signal convolved with Kernel.
        /// </summary>
        /// <remarks>
        /// To see how to setup the FFT for convolution, check:
        /// http://dspguru.com/dsp/reference/setting-fft-sizes-for-convolution-with-fft-techniques
        /// </remarks>
        public static Single[] FDConvolution(ArraySlice Signal, ArraySlice Kernel)
        {
            // Returns null, not an empty array, when either input is empty.
            if (Signal.Count < 1 || Kernel.Count < 1)
                return null;

            // A full linear convolution has Signal.Count + Kernel.Count − 1 samples. Example: 5
            // and 4 give 8.
            var fftSize = Signal.Count + Kernel.Count - 1;

            // N is the smallest power of two that is at least the convolution length, and never
            // less than 2. Example: a length of 8 gives N = 8, 9 gives 16, and 1 gives 2.
            var N = 2;
            while (N < fftSize)
            {
                N *= 2;
            }
            
            var fft = new FFTHandle((Int32)N);

            // New arrays start filled with zeros, so each copy is zero-padded to N. Since N is at
            // least the convolution length, the circular convolution from the FFT does not wrap
            // onto the result.
            Single[] signalFFT = new Single[N];
            Single[] kernelFFT = new Single[N];
            Signal.CopyTo(signalFFT);
            Kernel.CopyTo(kernelFFT);

            fft.RealFFT(signalFFT);
            fft.RealFFT(kernelFFT);

            // The arrays are converted implicitly to ArraySlice. The product of the two spectra
            // overwrites signalFFT.
            ElementWiseComplexMultiply(signalFFT, kernelFFT, signalFFT, true);

            fft.InverseRealFFT(signalFFT);

            // The returned array has length N. Only its first Signal.Count + Kernel.Count − 1
            // entries make up the convolution.
            MultiplyVectorByScalar(signalFFT, N);
            return signalFFT;
        }


        /// <summary>
        /// Copies a variable sized area from a ring buffer and stores the data in an interleaved vector.
        /// Ring buffers: https://en.wikipedia.org/wiki/Circular_buffer
        /// </summary>
        /// <param name="ringBufferVector">Vector treated as a ring buffer. (The vector where data is read)</param>
        /// <param name="storeReadIndex">The index on ringVector where the copy begins</param>
        /// <param name="outputVectorToWriteData">The vector where the extracted data will be written (in linear space).</param>
        /// <returns>The index on ringVector where the copy ends</returns>
        public static Int32 CopyDataFromRingBuffer(ArraySlice ringBufferVector, Int32 storeReadIndex, ArraySlice outputVectorToWriteData)
        {
            // Copies output.Count floats, starting at storeReadIndex and wrapping to the start of
            // the ring as needed. Example: a ring of 8, read index 6 and output of 5 copies
            // positions 6–7, then 0–2, and returns 3. An output longer than the ring wraps more
            // than once. An empty ring makes the modulo throw DivideByZeroException.
            var newStoreCount = outputVectorToWriteData.Count;
            // outputLocation is an absolute index into the output's backing array. Subtracting
            // Offset later turns it back into a slice-relative Drop.
            var outputLocation = outputVectorToWriteData.Offset;
            while (newStoreCount > 0)
            {
                // A read index equal to the ring length copies nothing on the first pass, and the
                // modulo then wraps it to 0.
                var remainingRingSize = ringBufferVector.Count - storeReadIndex;
                var copiedSize = Math.Min(newStoreCount, remainingRingSize);

                ringBufferVector.Drop(storeReadIndex).Take(copiedSize).CopyTo(outputVectorToWriteData.Drop(outputLocation - outputVectorToWriteData.Offset).Take(copiedSize));

                storeReadIndex = (storeReadIndex + copiedSize) % ringBufferVector.Count;
                outputLocation += copiedSize;
                newStoreCount -= copiedSize;
            }
            return storeReadIndex;
        }
        #endregion
        


        #region special optimized predcessors


        /// <summary>
        /// Calculates the magnitude of each complex number represented by interleaved data.
        /// </summary>
        /// <param name="input">The interleaved complex input vector.</param>
        /// <param name="output1">The output vector.</param>
        /// <param name="NumbersToProcess">The number of complex numbers contained in the input vector.</param>
        /// <param name="PositiveOffset">If true, the first element is not combined with the second one, and the second one is stored as the last bin when the input is shorter than needed.</param>
        public static void GetMagnitudesOfInterleavedComplexValues(Single[] input, Single[] output1, int NumbersToProcess, Boolean PositiveOffset)
        {
            // Works in place in output1. It squares the first 2·N floats, adds each square pair
            // into slot i, then takes square roots over the first N slots. Example with N = 3:
            // squares [a0²,b0²,a1²,b1²,a2²,b2²] turn into slots 0–2 holding a0²+b0², a1²+b1² and
            // a2²+b2². output1 must hold at least 2·N floats.
            ArraySlice output = output1.Slice(0, NumbersToProcess * 2);
            ArraySlice input2 = input.Slice(0, NumbersToProcess * 2);

            ElementWiseSquare(input2, output);

            // With PositiveOffset, slot 0 keeps only the square of the first float and does not
            // add the second.
            output1[0] = PositiveOffset ? output1[0] : output1[0] + output1[1];

            // Saved before the loop, because the loop overwrites slot 1 with the square sum of
            // pair 1.
            Single dcComponent = output1[1]; //store the second element in case we need it for Nyquist frequency

            // When the input holds fewer than 2·N floats, the loop stops one slot short and leaves
            // the last slot for the saved value.
            int maxIndex = (2*NumbersToProcess > input.Length) ?
                NumbersToProcess - 1 : 
                NumbersToProcess; // For simplicity, skip last bin.

            int currentIndex = 2;
            // Compacting in place is possible because the write index i is always behind the read
            // indexes 2i and 2i+1 for i ≥ 1. No square is overwritten before it is read.
            for (int i = 1; i < maxIndex; i++)
            {
                output1[i] = output1[currentIndex] + output1[currentIndex + 1];
                currentIndex += 2;
            }

            // The saved square of the second float goes into the last slot, so after the square
            // root it holds the absolute value of that float.
            if (PositiveOffset && 2 * NumbersToProcess > input.Length)
                output1[NumbersToProcess - 1] = dcComponent;//store last Nyquist frequency.

            // Square roots are taken only over the first N slots. The tail from N to 2·N keeps the
            // squared intermediates.
            ElementWiseSqrt(output.Take(NumbersToProcess));
            return;
        }
        #endregion
    }
}
