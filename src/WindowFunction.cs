/*
 * Fills a cosine window, alpha − (1−alpha)·cos(2πn/denominator), and reallocates the array only
 * when its length differs from size. Hamming uses 0.54. Hann uses 0.5, so size 4 gives 0, 0.75,
 * 0.75, 0. Hanning is shifted and widened so that neither end is zero. Half segments add size to
 * the denominator, and LatterHalf also adds it to the start index.
 */
using System;

public static class WindowFunction
{
	public static void Initialize(ref float[] window, WindowFunctionType type, int size, WindowFunctionSegment segment = WindowFunctionSegment.FullWindow)
	{
		if (window == null || window.Length != size)
		{
			window = new float[size];
		}
		// Types not listed in the switch fall back to these Hamming values.
		float alpha = 0.54f;
		int offset = 0;
		float denominator = size - 1;
		switch (type)
		{
		case WindowFunctionType.Hamming:
			alpha = 0.54f;
			offset = 0;
			denominator = size - 1;
			break;
		case WindowFunctionType.Hanning:
			alpha = 0.5f;
			offset = 1;
			denominator = size + 1;
			break;
		case WindowFunctionType.Hann:
			alpha = 0.5f;
			offset = 0;
			denominator = size - 1;
			break;
		}
		if (segment == WindowFunctionSegment.FirstHalf || segment == WindowFunctionSegment.LatterHalf)
		{
			denominator += size;
			if (segment == WindowFunctionSegment.LatterHalf)
			{
				offset += size;
			}
		}
		float beta = 1f - alpha;
		int n = offset;
		for (int i = 0; i < window.Length; i++)
		{
			window[i] = alpha - beta * (float)Math.Cos(Math.PI * 2.0 * (float)n / denominator);
			n++;
		}
	}
}
