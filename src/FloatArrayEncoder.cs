/*
 * Quantizes a float array into 16-bit signed integers. The scale is chosen so that the largest
 * magnitude among the first length elements maps to short.MaxValue. It returns the bytes and an
 * xScale that converts decoded shorts back to approximate floats. Only the first length elements
 * are read or written.
 */
using System;
using UnityEngine;

public static class FloatArrayEncoder
{
	/// <summary>
	/// Utility function to pack a float array to 16-bit byte array and scaling factor. 
	/// </summary>
    public static void EncodeFloatArrayWith16BitResolution(out byte[] bytes, out float xScale, float[] array, int length)
    {
        float maxValue = FindMaximumAbsoluteFloatValueInArray(array, length);
        // Example: a peak of 2.0 gives factor 32767 / 2 = 16383.5 and xScale of about 0.000061, so
        // 2.0 encodes as 32767 and -2.0 as -32767.
        float factor = (float)short.MaxValue / maxValue;
        xScale = 1.0f / factor;

        bytes = new byte[2 * length];

        int byteIndex = 0;
        for (int floatArrayIndex = 0; floatArrayIndex < length; floatArrayIndex++)
        {
            var shortValue = (short)System.Math.Round(factor * array[floatArrayIndex]);
            var valueBytes = BitConverter.GetBytes(shortValue);                   
            bytes[byteIndex] = valueBytes[0];
            bytes[byteIndex + 1] = valueBytes[1];                    
            byteIndex += 2;
        }       
    }

    private static float FindMaximumAbsoluteFloatValueInArray(float[] magnitudes, int length)
    {
        float maxValue = 0.0f;
        for (int i = 0; i < length; i++)
        {
            if (maxValue < Mathf.Abs( magnitudes[i] ))
            {
                maxValue = Mathf.Abs( magnitudes[i] );
            }
        }
        return maxValue;
    }
}
