/*
 * Cuts a sample stream into frames of FrameSize that overlap by FrameSize minus FrameHop and hands
 * each frame to ProcessFrame. Process returns how many input samples it consumed, so the caller
 * re-offers the rest; Flush pads a partial frame with zeros, processes it and empties the buffer.
 */
using System;
using Drasaren.VectorToolsAPI;

public abstract class FixedFrameSizeProcessor : IProcessor, IProcessor<NoParameters>
{
	protected readonly int FrameSize;
	protected readonly int FrameHop;
	readonly float[] frameBuffer;
	int bufferedCount;


	protected abstract void ProcessFrame(ArraySlice frame);

	protected FixedFrameSizeProcessor(int frameSize, int frameHop)
	{
		if (frameHop > frameSize)
		{
			throw new ArgumentException("frame hop " + frameHop + " may not exceed frame size " + frameSize);
		}
		FrameSize = frameSize;
		FrameHop = frameHop;
		frameBuffer = new float[frameSize];
	}

	public int Process(ArraySlice input, NoParameters parameters)
	{
		// With nothing buffered, a whole frame is processed straight from the input and only
		// FrameHop samples are consumed, so the overlap is read again from the input.
		if (bufferedCount == 0 && input.Count >= FrameSize)
		{
			ProcessFrame(input.Take(FrameSize));
			return FrameHop;
		}

		int count = Math.Min(FrameSize - bufferedCount, input.Count);
		Array.Copy(input.Data, input.Offset, frameBuffer, bufferedCount, count);
		bufferedCount += count;

		if (bufferedCount == FrameSize)
		{
			ProcessFrame(new ArraySlice(frameBuffer));
			// Keeps the overlap: with FrameSize 4 and FrameHop 2, the last two samples move to the
			// front and bufferedCount becomes 2.
			Array.Copy(frameBuffer, FrameHop, frameBuffer, 0, FrameSize - FrameHop);
			bufferedCount = FrameSize - FrameHop;
		}
		return count;
	}

	public void Flush()
	{
		// Flush with zeros.
		VectorAPI.FillWithValue(new ArraySlice(frameBuffer, bufferedCount, FrameSize - bufferedCount), 1, 0f);
		ProcessFrame(new ArraySlice(frameBuffer));
		bufferedCount = 0;
	}
}
