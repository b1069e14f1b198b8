using System;
using System.Collections.Generic;
using Drasaren.FFT;
using Drasaren.VectorToolsAPI;
using UniRx;
using UnityEngine;
using Xunit;

// The game's managed wrappers over the native audio library, run through the
// libPrivarenDSP.so stand-in built beside the test assemblies.
[Collection("Engine")]
public class NativeDspTests : IDisposable
{
    public NativeDspTests() { EngineLoop.Reset(); }

    public void Dispose() { EngineLoop.Reset(); }

    // Job: convolution through the FFT (forward, complex product with packed DC/Nyquist, inverse, rescale).
    [Fact]
    public void FrequencyDomainConvolutionEqualsTheDirectOne()
    {
        float[] result = VectorAPI.FDConvolution(new float[] { 1, 2, 3 }, new float[] { 1, 1 });

        Assert.Equal(4, result.Length); // padded to the next power of two
        float[] expected = { 1, 3, 5, 3 };
        for (int i = 0; i < expected.Length; i++)
            Assert.Equal(expected[i], result[i], 4);
    }

    // Job: a spectrum's magnitudes read from the packed interleaved layout peak at the tone's bin.
    [Fact]
    public void MagnitudeSpectrumPeaksAtTheToneBin()
    {
        const int size = 64, bin = 5;
        var samples = new float[size];
        for (int i = 0; i < size; i++)
            samples[i] = Mathf.Cos(2 * Mathf.PI * bin * i / size);
        var magnitudes = new float[size];
        using (var fft = FFTHandle.GetInstance(size))
            fft.RealFFT(samples);

        VectorAPI.GetMagnitudesOfInterleavedComplexValues(samples, magnitudes, size / 2, true);

        Assert.Equal(bin, VectorAPI.FindMaxValueIndex(new ArraySlice(magnitudes, 0, size / 2)));
        Assert.Equal(0.5f, magnitudes[bin], 4);
    }

    // Job: the weighted median takes the value where the ascending weights reach the threshold.
    [Fact]
    public void WeightedMedianFollowsTheWeights()
    {
        var order = new int[4];
        float median = VectorAPI.WeightedMedian(new float[] { 40, 10, 30, 20 }, new float[] { 0, 1, 1, 1 }, 0.5f, order);

        Assert.Equal(20f, median);
        Assert.Equal(new[] { 1, 3, 2, 0 }, order);
    }

    // Rule: an empty slice has no maximum unless a default is given.
    [Fact]
    public void MaximumOfNothingThrowsWithoutADefault()
    {
        Assert.Throws<InvalidOperationException>(() => VectorAPI.MaxValue(ArraySlice.Empty));
        Assert.Equal(-1f, VectorAPI.MaxValue(ArraySlice.Empty, -1f));
    }

    // Job: samples written and read through the native ring buffer come out in order across the wrap.
    [Fact]
    public void RingBufferKeepsTheOrderAcrossTheWrap()
    {
        using (var ring = new NativeRingBuffer(4))
        {
            var output = new float[4];
            Assert.Equal(3, ring.Write(new float[] { 1, 2, 3 }));
            Assert.Equal(2, ring.Read(output, 0, 2));
            Assert.Equal(3, ring.Write(new float[] { 4, 5, 6, 7 })); // only three places are free

            Assert.Equal(0, ring.WriteCapacity);
            Assert.Equal(4, ring.Read(output));
            Assert.Equal(new float[] { 3, 4, 5, 6 }, output);
            Assert.Equal(0, ring.ReadCapacity);
        }
    }

    // Job: the native MIDI device list arrives decoded on the main thread; this machine has no devices.
    [Fact]
    public void MidiDeviceListArrivesEmpty()
    {
        List<string> devices = null;
        using (var manager = new MidiDeviceManager())
        using (manager.Devices.Subscribe(list => devices = list))
        {
            EngineLoop.Step();
            Assert.NotNull(devices);
            Assert.Empty(devices);
        }
    }

    // Job: resampling halves the sample count from 48 kHz to 24 kHz and keeps a ramp a ramp.
    [Fact]
    public void ResamplerConvertsTheRate()
    {
        var input = new float[480];
        for (int i = 0; i < input.Length; i++) input[i] = i;
        var output = new float[480];
        int written;
        using (var resampler = new NativeResampler(48000, 24000, input.Length))
            written = resampler.Process(input, output);

        Assert.Equal(240, written);
        Assert.Equal(2f, output[1]);
        Assert.Equal(478f, output[239]);
    }

    // Rule: DSP clock differences convert to TimeSpan through the native clock period.
    [Fact]
    public void DspClockTicksConvertToTimeSpans()
    {
        DSPTime start = DSPTime.FromNativeTicks(0);
        Assert.Equal(TimeSpan.FromMilliseconds(1500), DSPTime.FromNativeTicks(1500000000L) - start);
        Assert.True(DSPTime.Now - start > TimeSpan.Zero);
    }
}
